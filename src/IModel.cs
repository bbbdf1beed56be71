namespace SimpleLabJack
{
    /// <summary>
    /// Handler that a model calls on each attached view, with the model as sender.
    /// </summary>
    public delegate void UpdateEventHandler(object sender);

    /// <summary>
    /// Subject side of the observer pattern: views attach and detach, Notify updates them all.
    /// </summary>
    public interface IModel
    {
        void Attach(IView view);
        void Detach(IView view);
        void Notify();
    }
}
