namespace SimpleLabJack
{
    /// <summary>
    /// Observer side: a view that a model updates, passing itself as sender.
    /// </summary>
    public interface IView
    {
        void Update(object sender);
    }
}
