/*
 * Notify calls the Update of every attached view with this model as sender, and does nothing when
 * no view is attached.
 */
namespace SimpleLabJack
{
	public abstract class Model : IModel
	{
		public void Attach(IView view)
		{
			_views += view.Update;
		}
		public void Detach(IView view)
		{
			_views -= view.Update;
		}
		public void Notify()
		{
			if (_views != null) _views(this);
		}
		private event UpdateEventHandler _views;
	}
}
