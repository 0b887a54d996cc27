/*
 * A plain property bag with no behaviour: every value is a public get/set property, most of them
 * strings even where they look numeric, while Width and Height are int, Fabushijian is a DateTime
 * and JsonEntity holds a Newtonsoft JObject.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Drabenex.Course.WPF.CourseLibrary
{
    /// <summary>
    /// 课件素材信息，由课件库列表的 JSON 转换而来
    /// </summary>
    public class MeterialCourseInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Jiage { get; set; }
        public string LeibieId { get; set; }
        public string Leibie { get; set; }
        public string SearchWords { get; set; }
        public string Biaoqian { get; set; }
        public string SuoluetuUrl { get; set; }
        public string PrewUrl { get; set; }
        public string EntityUrl { get; set; }
        public string TmplShutUrl { get; set; }
        public JObject JsonEntity { get; set; }
        public string PrewFileType { get; set; }
        public string SmallFileType { get; set; }
        public string EntityFileType { get; set; }
        public string SucaibaoId { get; set; }
        public string SucaibaoName { get; set; }
        public string Gongyingshang { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// pages, usedNum and readNum are strings, so sorting or summing them needs parsing first.
        /// </summary>
        public string pages { get; set; }
        public string usedNum { get; set; }
        public string readNum { get; set; }
        public string desc { get; set; }
        public DateTime Fabushijian { get; set; }
        /// <summary>
        /// Defaults to false, and nothing in this class changes it.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
