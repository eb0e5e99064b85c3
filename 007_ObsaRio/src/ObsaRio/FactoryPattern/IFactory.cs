namespace ObsaRio.FactoryPattern
{
    /// <summary>
    /// Creates new instances of T; pools call it whenever they need to grow.
    /// </summary>
    public interface IFactory<out T>
    {
        T Create();
    }
}
