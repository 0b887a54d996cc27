/*
 * Data holder for one material image record, mixing private fields wrapped by plain get/set
 * properties with auto-properties, none of which validates, converts or notifies. Most values,
 * including Jiage, Shiyongliang, Hangshu and Lieshu, travel as strings left for readers to parse,
 * while Width and Height are ints and Fabushijian a DateTime. JsonEntity keeps a Newtonsoft.Json
 * JObject beside the typed fields, and nothing here keeps the two in step. Inside this class the
 * simple name Guid means the string property, so the System.Guid type must be written with its
 * namespace here.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Drabenex.Course.WPF.CourseTestLets
{
    /// <summary>
    /// 素材信息类
    /// </summary>
    public class MeterialImageInfo
    {
        /// <summary>
        /// ID
        /// </summary>
        private string id;
        /// <summary>
        /// 名称
        /// </summary>
        private string name;
        /// <summary>
        /// 供应商名称
        /// </summary>
        private string gongyingshang;
        /// <summary>
        /// 是否收费
        /// </summary>
        private bool shifoushoufei;
        /// <summary>
        /// 价格
        /// </summary>
        private string jiage = "0";
        /// <summary>
        /// 类型ID
        /// </summary>
        private string leibieId;
        /// <summary>
        /// 类型名称
        /// </summary>
        private string leibie;
        /// <summary>
        /// 标签
        /// </summary>
        private string biaoqian;
        /// <summary>
        /// 发布时间
        /// </summary>
        private DateTime fabushijian;
        /// <summary>
        /// 使用量
        /// </summary>
        private string shiyongliang;
        /// <summary>
        /// 行数
        /// </summary>
        private string hangshu;
        /// <summary>
        /// 列数
        /// </summary>
        private string lieshu;
        /// <summary>
        /// 缩略图地址
        /// </summary>
        private string suoluetuUrl;
        /// <summary>
        /// 预览图地址
        /// </summary>
        private string prewUrl;
        /// <summary>
        /// 实体地址
        /// </summary>
        private string entityUrl;
        /// <summary>
        /// 类型
        /// </summary>
        private string leixing;
        /// <summary>
        /// 素材包名称
        /// </summary>
        private string sucaibaoName;
        /// <summary>
        /// 素材包ID
        /// </summary>
        private string sucaibaoId;
        /// <summary>
        /// 素材包对象
        /// </summary>
        public JObject JsonEntity { get; set; }
        /// <summary>
        /// 预览文件类型
        /// </summary>
        public string PrewFileType { get; set; }
        /// <summary>
        /// 实体文件类型
        /// </summary>
        public string EntityFileType { get; set; }
        /// <summary>
        /// 缩略图文件类型
        /// </summary>
        public string SmallFileType { get; set; }
        /// <summary>
        /// 搜索关键字
        /// </summary>
        public string SearchWords { get; set; }
        /// <summary>
        /// 素材宽度
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// 素材高度
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Has no backing field and is separate from Shiyongliang; setting one leaves the other
        /// unchanged.
        /// </summary>
        public string usedNum { get; set; }

        /// <summary>
        /// 生成的guid间隔
        /// </summary>
        public string Guid { get; set; }
        /// <summary>
        /// Leaves Jiage at "0", the other strings and JsonEntity null, Shifoushoufei false, Width
        /// and Height 0 and Fabushijian at DateTime.MinValue; every other value comes only from the
        /// setters.
        /// </summary>
        public MeterialImageInfo()
        {
        }
        /// <summary>
        /// Like the other wrapped properties, stores and returns the value unchanged, so an empty
        /// or duplicate Id is accepted.
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        public string Gongyingshang
        {
            get
            {
                return gongyingshang;
            }
            set
            {
                gongyingshang = value;
            }
        }
        /// <summary>
        /// Independent of Jiage: nothing forces a price when this is true or "0" when it is false.
        /// </summary>
        public bool Shifoushoufei
        {
            get
            {
                return shifoushoufei;
            }
            set
            {
                shifoushoufei = value;
            }
        }
        /// <summary>
        /// Returns "0" until assigned, the only string here with a non-null default, so a read
        /// yields null only after null is set explicitly.
        /// </summary>
        public string Jiage
        {
            get
            {
                return jiage;
            }
            set
            {
                jiage = value;
            }
        }
        /// <summary>
        /// LeibieId and Leibie are separate fields that nothing ties together, so setting one
        /// leaves the other as it was.
        /// </summary>
        public string LeibieId
        {
            get
            {
                return leibieId;
            }
            set
            {
                leibieId = value;
            }
        }
        public string Leibie
        {
            get
            {
                return leibie;
            }
            set
            {
                leibie = value;
            }
        }
        public string Biaoqian
        {
            get
            {
                return biaoqian;
            }
            set
            {
                biaoqian = value;
            }
        }

        /// <summary>
        /// Being a DateTime it is never null; an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime Fabushijian
        {
            get
            {
                return fabushijian;
            }
            set
            {
                fabushijian = value;
            }
        }
        /// <summary>
        /// A string, so numeric use means parsing; it starts null, unlike Jiage.
        /// </summary>
        public string Shiyongliang
        {
            get
            {
                return shiyongliang;
            }
            set
            {
                shiyongliang = value;
            }
        }
        /// <summary>
        /// Stored as text like Lieshu below, whereas Width and Height are ints; the class does not
        /// relate the two pairs.
        /// </summary>
        public string Hangshu
        {
            get
            {
                return hangshu;
            }
            set
            {
                hangshu = value;
            }
        }
        public string Lieshu
        {
            get
            {
                return lieshu;
            }
            set
            {
                lieshu = value;
            }
        }
        /// <summary>
        /// The three address properties are stored as given; no file type property is set or
        /// checked from them.
        /// </summary>
        public string SuoluetuUrl
        {
            get
            {
                return suoluetuUrl;
            }
            set
            {
                suoluetuUrl = value;
            }
        }
        public string PrewUrl
        {
            get
            {
                return prewUrl;
            }
            set
            {
                prewUrl = value;
            }
        }
        public string EntityUrl
        {
            get
            {
                return entityUrl;
            }
            set
            {
                entityUrl = value;
            }
        }
        public string Leixing
        {
            get
            {
                return leixing;
            }
            set
            {
                leixing = value;
            }
        }

        /// <summary>
        /// SucaibaoName and SucaibaoId are stored independently, and neither is filled from or
        /// checked against JsonEntity.
        /// </summary>
        public string SucaibaoName
        {
            get
            {
                return sucaibaoName;
            }
            set
            {
                sucaibaoName = value;
            }
        }

        public string SucaibaoId
        {
            get
            {
                return sucaibaoId;
            }
            set
            {
                sucaibaoId = value;
            }
        }
    }
}
