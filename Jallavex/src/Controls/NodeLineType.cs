/*
 * Enumerates three line styles for nodes; None, being zero, is the default.
 */
namespace Jallavex.Controls
{
    internal enum NodeLineType
    {
        None,
        Straight,
        WithChildren
    }
}
