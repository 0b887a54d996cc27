/*
 * Plain data holder with eight string fields, one bool and one DateTime behind pass-through
 * get/set properties, with no validation or conversion. It shares most property names with
 * TempletInfo but no code, and carries Mobanshuliang in place of that class's extra fields.
 */
using System;

namespace Drabenex.Course.WPF.CourseTestLets
{
	public class TempletLibInfo
	{
		/// <summary>
		/// All start null until assigned; Mobanshuliang is kept as a string, not a number.
		/// </summary>
		private string id,name, gongyingshang,jiage,leibie,biaoqian,suoluetuUrl,mobanshuliang;
		private bool shifoushoufei;
		private DateTime fabushijian;

		/// <summary>
		/// Leaves the strings null, the bool false and the date at DateTime.MinValue.
		/// </summary>
		public TempletLibInfo()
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
		public DateTime Fabushijian {
			get {
				return fabushijian;
			}
			set {
				fabushijian = value;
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
		public string Mobanshuliang {
			get {
				return mobanshuliang;
			}
			set {
				mobanshuliang = value;
			}
		}
	}
}
