/*
 * Plain data holder with fourteen string fields, one bool and one DateTime, each exposed through a
 * get/set property that stores and returns the value unchanged. No property validates, converts or
 * raises change notifications, so callers must parse or check the string values themselves.
 */
using System;

namespace Drabenex.Course.WPF.CourseTestLets
{
	public class TempletInfo
	{
		/// <summary>
		/// All of these start null until assigned; no setter checks or converts what it receives.
		/// </summary>
		private string id,name, gongyingshang,jiage,leibie,biaoqian,shiyongliang,suoluetuUrl,prewUrl,entityUrl,leixing,mobanbaoName,mobanbaoId,mobanyeshu ;
		/// <summary>
		/// Defaults to false when never assigned.
		/// </summary>
		private bool shifoushoufei;
		/// <summary>
		/// Defaults to DateTime.MinValue until assigned.
		/// </summary>
		private DateTime fabushijian;

		/// <summary>
		/// Leaves every field at its default, so each value comes only from the setters.
		/// </summary>
		public TempletInfo()
		{
		}
		
		public string Id {
			get {
				return id;
			}
			set {
				id = value;
			}
		}
		
		public string Name {
			get {
				return name;
			}
			set {
				name = value;
			}
		}
		public string Gongyingshang {
			get {
				return gongyingshang;
			}
			set {
				gongyingshang = value;
			}
		}
		public bool Shifoushoufei {
			get {
				return shifoushoufei;
			}
			set {
				shifoushoufei = value;
			}
		}
		public string Jiage {
			get {
				return jiage;
			}
			set {
				jiage = value;
			}
		}
		public string Leibie {
			get {
				return leibie;
			}
			set {
				leibie = value;
			}
		}
		public string Biaoqian {
			get {
				return biaoqian;
			}
			set {
				biaoqian = value;
			}
		}
		
		/// <summary>
		/// Unlike the string properties, this is a value type, so reading it never gives null.
		/// </summary>
		public DateTime Fabushijian {
			get {
				return fabushijian;
			}
			set {
				fabushijian = value;
			}
		}
		public string Shiyongliang {
			get {
				return shiyongliang;
			}
			set {
				shiyongliang = value;
			}
		}
		public string SuoluetuUrl {
			get {
				return suoluetuUrl;
			}
			set {
				suoluetuUrl = value;
			}
		}
		public string PrewUrl {
			get {
				return prewUrl;
			}
			set {
				prewUrl = value;
			}
		}
		public string EntityUrl {
			get {
				return entityUrl;
			}
			set {
				entityUrl = value;
			}
		}
		public string Leixing {
			get {
				return leixing;
			}
			set {
				leixing = value;
			}
		}

		public string MobanbaoName {
			get {
				return mobanbaoName;
			}
			set {
				mobanbaoName = value;
			}
		}
		
		public string MobanbaoId {
			get {
				return mobanbaoId;
			}
			set {
				mobanbaoId = value;
			}
		}

		public string Mobanyeshu {
			get {
				return mobanyeshu;
			}
			set {
				mobanyeshu = value;
			}
		}
	}
}
