// Stand-in for the Zen library (TerminalController): adds a mod's commands to the game console.
namespace Zen.Lib.TerminalCtrl
{
    public class TerminalController
    {
        public void CreateCommand(TerminalCommand command) =>
            Console.AddCommand(command.SyntaxName, command.Description, command.Exec, command.IsCheat);
    }
}
