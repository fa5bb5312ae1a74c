/*
 * Event arguments that carry one read-write text string, set when the arguments are created.
 */
using System;

namespace TalviMex.Control
{
    class InsertArgs : EventArgs
    {
        private string text;

        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        public InsertArgs(string text) : base()
        {
            this.text = text;
        }
    }
}
