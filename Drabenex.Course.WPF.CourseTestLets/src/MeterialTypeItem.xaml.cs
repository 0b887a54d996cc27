/*
 * Category label that shows the Name of its MeterialImageTypeInfo, which must be assigned before
 * InitValue, and recolors its text for hover and selection.
 */
using System.Windows.Media;
using System.Windows.Controls;
using Drabenex.Course.WPF.MaterialLibrary;
using Drabenex.Course.WPF.CourseLibrary;
namespace Drabenex.Course.WPF.CourseTestLets
{
    /// <summary>
    /// MeterialTypeItem.xaml 的交互逻辑
    /// </summary>
    public partial class MeterialTypeItem : UserControl
	{
		/// <summary>
		/// Set by the caller; SetSelected and SetUnselected only recolor and never change it.
		/// </summary>
		public bool IsSelected=false;
        public MeterialTypeItem()
        {
            InitializeComponent();
        }
		public void InitValue()
		{
			txtValue.Text=this.MeterialImageTypeInfo.Name;
		}
		public MeterialImageTypeInfo MeterialImageTypeInfo{get;set;}
		public void SetSelected(){
			txtValue.Foreground = new SolidColorBrush(AppUtil.ToColor("#FF0099FF"));
		}
		public void SetUnselected(){
			txtValue.Foreground = new SolidColorBrush(AppUtil.ToColor("#FF666666"));
		}
		public void SetMouseEnter(){
			txtValue.Foreground = new SolidColorBrush(AppUtil.ToColor("#FF0099FF"));
		}
		public void SetMouseLeave(){
			// Leaving the item keeps the highlight on a selected item.
			if(!IsSelected)
			{
				txtValue.Foreground = new SolidColorBrush(AppUtil.ToColor("#FF666666"));	
			}
		}
    }
}
