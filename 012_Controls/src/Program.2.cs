using System;

static partial class Program
{
    private sealed partial class CallbackHolder
    {
        /// <summary>
        /// Quit hook: true lets the program quit.
        /// </summary>
        public bool tr() => throw new NotImplementedException();

        /// <summary>
        /// Background job started with the program.
        /// </summary>
        public void bhu() => throw new NotImplementedException();
    }
}
