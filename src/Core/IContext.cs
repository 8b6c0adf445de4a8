/*
 * Stores and fetches untyped context values by string name.
 */
namespace Norvano.VW.RT.Web.Core
{
    public interface IContext
    {
        void SetContextValue(string sContextName, object ContextValue);
        object GetContextValue(string sContextName);
    }

}
