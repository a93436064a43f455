// Stand-in for namespaces that src only imports (Holoville.HOTween, Holoville.HOTween.Core, Boomlagoon.JSON): a plain stand-in written for this project from its callers.
// Nothing of them is called; one placeholder type in each makes the using lines compile.

namespace Holoville.HOTween
{
    internal static class ImportedOnly { }
}

namespace Holoville.HOTween.Core
{
    internal static class ImportedOnly { }
}

namespace Boomlagoon.JSON
{
    internal static class ImportedOnly { }
}
