/*
 * Carries one control event as a command string plus an optional object array of arguments. The
 * single-argument constructor leaves Args null, so readers must allow for that.
 */
using System.Linq;

namespace TouchDesigner.Helper
{
    /// <summary>
    /// Encapsulates informations of control event from Message Hub.
    /// </summary>
    public class EventData
    {
        private string command;
        private object[] args;

        public string Command
        {
            get { return this.command; }
            set
            {
                this.command = value;
            }
        }

        public object[] Args
        {
            get { return this.args; }
            set
            {
                this.args = value;
            }
        }

        public EventData(string command)
        {
            this.Command = command;
        }

        public EventData(string command, object[] args)
        {
            this.Command = command;
            this.Args = args;
        }
    }
}
