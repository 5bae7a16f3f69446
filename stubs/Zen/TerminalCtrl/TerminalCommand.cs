// Stand-in for the Zen library (TerminalCommand): a console command of a mod, registered under the
// library's "zen_" prefix.
namespace Zen.Lib.TerminalCtrl
{
    public abstract class TerminalCommand
    {
        public abstract string Name { get; }
        public virtual string Syntax => SyntaxName;
        public virtual string Description => string.Empty;
        public virtual bool IsCheat => false;

        /// <summary>The name typed in the console.</summary>
        public string SyntaxName => "zen_" + Name;

        /// <summary>Runs the command; args[0] is the command name, the user's arguments follow.</summary>
        public abstract void Exec(string[] args);
    }
}
