/*
 * Kinds of update repository, numbered 0 to 3 in declaration order.
 */
using System.Windows.Forms;
using System.Security;

namespace Tvsu.Beans
{
    public enum RepositoryTypes
    {
        UNKNOWN,
        SUPPORTCENTER,
        LOCAL,
        PRELOAD
    }

}
