// Stand-in for the ModernUI library's DefaultLinkNavigator: maps link URIs such as cmd://name to the commands they run.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace FirstFloor.ModernUI.Windows.Navigation
{
    public class DefaultLinkNavigator
    {
        public Dictionary<Uri, ICommand> Commands { get; } = new Dictionary<Uri, ICommand>();
    }
}
