using System.Collections.Generic;

namespace Pug.UIWidgets
{
    /// <summary>
    /// The evaluation units of one switcher component, in the order they were registered.
    /// </summary>
    public class EvaluationUnitManager
    {
        public List<EvaluationUnit> Units { get; } = new List<EvaluationUnit>();

        public void RegisterUnit(EvaluationUnit unit)
        {
            Units.Add(unit);
        }
    }
}
