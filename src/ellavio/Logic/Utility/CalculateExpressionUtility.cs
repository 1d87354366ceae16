/*
 * Evaluates an arithmetic expression through DataTable's expression engine and returns it as a
 * double; "(108-4)*4*0.02466" gives 416*0.02466 = 10.25856.
 */
using System;
using System.Data;

namespace ellavio.Logic.Utility
{
    /// <summary>
    /// 计算公式(四则运算与括号)
    /// </summary>
    public class CalculateExpressionUtility
    {
        /// <summary>
        /// 计算表达式的值,如 "(108-4)*4*0.02466"
        /// </summary>
        public static double Calculate(string expression)
        {
            return Convert.ToDouble(new DataTable().Compute(expression, ""));
        }
    }
}
