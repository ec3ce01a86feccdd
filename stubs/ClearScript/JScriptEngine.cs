// Stand-in for Microsoft.ClearScript.Windows.JScriptEngine (ClearScript's host for the Windows JScript engine,
// a Windows component that does not exist here). Only the members that LibraryService calls; the script
// runs in Jint.
namespace Microsoft.ClearScript.Windows
{
    public class JScriptEngine : System.IDisposable
    {
        private readonly Jint.Engine engine = new Jint.Engine();

        public void Execute(string code)
        {
            engine.Execute(code);
        }

        public void AddHostObject(string itemName, object target)
        {
            engine.SetValue(itemName, target);
        }

        public object Evaluate(string code)
        {
            return engine.Evaluate(code).ToObject();
        }

        public void Dispose()
        {
            engine.Dispose();
        }
    }
}
