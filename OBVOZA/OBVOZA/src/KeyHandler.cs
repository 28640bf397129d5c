using System;
using System.Windows.Forms;

namespace OBVOZA
{
    /// <summary>
    /// Global delegate for key handling at the client-level.
    /// </summary>
    /// <param name="e">The KeyEventArgs of the key being handled.</param>
    /// <param name="parameter">The parameter configured for the key.</param>
    /// <returns>Returns true on successful running; false otherwise.</returns>
    public delegate bool KeyHandler(KeyEventArgs e, String parameter);
}
