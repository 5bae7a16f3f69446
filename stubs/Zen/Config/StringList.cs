// Stand-in for the Zen library (StringList): a setting whose value is a list of strings, shown
// comma separated.
using System.Collections.Generic;

namespace Zen.Lib.Config
{
    public class StringList : List<string>
    {
    }
}
