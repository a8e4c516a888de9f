using System;
using MegaTile2.Models;

namespace MegaTile2.Classes
{
    /// <summary>
    /// The action chosen for a tile and the data it takes (contacts, an address, a search term).
    /// </summary>
    public class ActionChangedEventArgs : EventArgs
    {
        public ActionChangedEventArgs(ValidActions action, string data)
        {
            Action = action;
            Data = data;
        }

        public ValidActions Action { get; private set; }

        public string Data { get; private set; }
    }
}
