/*
 * Delegate signature for handlers that take a sender and a ChangePagedEventArgs.
 */
namespace Drabenex.Course.WPF.CourseTestLets
{
	public delegate void ChangePagedEventHandler(object sender, ChangePagedEventArgs e);
}
