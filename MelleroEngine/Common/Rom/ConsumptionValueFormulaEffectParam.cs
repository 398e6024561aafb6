namespace Mellero.Common.Rom
{
    public class ConsumptionValueFormulaEffectParam : FormulaEffectParamBase
    {
        // How the result meets the status: added to it.
        public enum FormulaEffectType
        {
            Add,
        }

        public FormulaEffectType FormulaType;
    }
}
