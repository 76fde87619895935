/*
 * A mine controller that passes itself to the visitor's matching Visit overload.
 */
using SonicDash.Utils;

namespace SonicDash.Boss
{
    public class BossPermanentMineController : BossMineController, Visitable
    {
        public void Accept(Visitor vistior)
        {
            vistior.Visit(this);
        }
    }
}
