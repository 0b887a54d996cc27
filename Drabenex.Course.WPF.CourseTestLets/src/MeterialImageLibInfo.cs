/*
 * Plain data holder with nine string fields, one bool and one DateTime, each behind a get/set
 * property that stores and returns the value unchanged. It repeats much of MeterialImageInfo's
 * property set but shares no code with it, so a change to one class is not reflected in the other.
 */
using System;

namespace Drabenex.Course.WPF.CourseTestLets
{
    /// <summary>
    /// 素材库对象
    /// </summary>
    public class MeterialImageLibInfo
    {
		/// <summary>
		/// All start null, Jiage included, unlike MeterialImageInfo where Jiage starts as "0";
		/// Sucaishuliang is likewise text, not a number.
		/// </summary>
		private string id,name, gongyingshang,jiage,leibie,biaoqian,suoluetuUrl,prewUrl,sucaishuliang;
		private bool shifoushoufei;
		/// <summary>
		/// Reads as DateTime.MinValue until assigned.
		/// </summary>
		private DateTime fabushijian;

        /// <summary>
        /// Sets nothing, so every value comes only from the setters.
        /// </summary>
        public MeterialImageLibInfo()
        {
        }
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
        /// <summary>
        /// Stored as given; nothing checks it against any list of items.
        /// </summary>
        public string Sucaishuliang
        {
        	get
        	{
        		return sucaishuliang;
        	}
        	set
        	{
        		sucaishuliang = value;
        	}
        }
    }
}
