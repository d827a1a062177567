namespace DotNetCommon.ViewModel.Base
{
    /// <summary>
    /// Holds a reference that can be filled in later, e.g. by a view, after the owner was created.
    /// </summary>
    public class Wrapper<T>
    {
        public Wrapper(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
