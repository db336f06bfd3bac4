/*
 * Carries a command and its parameter, both fixed at construction, as event data so that a handler
 * can run or inspect the command.
 */
using System;
using System.Windows.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
    class CustomCommandEventArgs : EventArgs
    {
        private ICommand mCommand;
        private object mCommandParameter;
        public CustomCommandEventArgs(ICommand command, object commandParameter)
        {
            mCommand = command;
            mCommandParameter = commandParameter;
        }

        public ICommand Command { get { return mCommand; } }
        public object CommandParameter { get { return mCommandParameter; } }
    }
}
