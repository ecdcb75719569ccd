/*
 * Pairs a verb name with its command string; both are set once in the constructor and exposed
 * read-only.
 */
namespace taltaTro.Hurricane.InterOp.Windows
{
    public class ProgramVerb
    {
        private string command;
        private string name;

        public string Command { get { return command; } }
        public string Name { get { return name; } }

        public ProgramVerb(string name, string command)
        {
            this.name = name;
            this.command = command;
        }
    }

}
