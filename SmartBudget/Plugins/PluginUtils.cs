/*
 * Validates the argument array that each plugin receives, throwing ArgumentException when it is
 * null or when its length differs from the expected count, such as three parameters where two are
 * expected.
 */
using System;

namespace LanvoNo.SmartBudget.Plugins
{
    class PluginUtils
    {
        public static void CheckCallParameters(object [] callParameters, int length)
        {
            if (callParameters == null)
            {
                throw new ArgumentException("Параметры плагина не могут быть равны null", "callParameters");
            }
            if (callParameters.Length != length)
            {
                throw new ArgumentException("Неверное число параметров вызова плагина", "callParameters");
            }
        }
    }
}
