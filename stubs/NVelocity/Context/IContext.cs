// Stand-in for NVelocity's context interface, which no registry here serves.
namespace NVelocity.Context
{
    /// <summary>
    /// The names that a template's references resolve against.
    /// </summary>
    public interface IContext
    {
        object Put(string key, object value);

        object Get(string key);
    }
}
