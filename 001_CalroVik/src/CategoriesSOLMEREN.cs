/*
 * Decides whether a Revit built-in category belongs to either of two fixed sets, matched by the
 * category's integer enum value. IsCategorySOLMEREN tests the broad set and
 * IsCategoryContainFabric tests a narrower one. Each test has a Category overload that turns the
 * Category into a BuiltInCategory through SetSOLMERENMain.GetBuiltInCategory and then hands it to
 * the BuiltInCategory overload. The code keeps no state, so the methods can be called in any
 * order.
 */
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    internal class CategoriesSOLMEREN
    {
        public static bool IsCategorySOLMEREN(BuiltInCategory bCat)
        {
            // Casting to int lets the switch match raw enum values. Membership is this fixed list
            // of 90 negative values. Any other value returns false through default, including a
            // value the enum does not define.
            var num = (int)bCat;
            switch (num)
            {
                case -2009038:
                case -2009030:
                case -2009016:
                case -2009000:
                case -2008171:
                case -2008149:
                case -2008132:
                case -2008130:
                case -2008128:
                case -2008126:
                case -2008122:
                case -2008099:
                case -2008087:
                case -2008085:
                case -2008083:
                case -2008081:
                case -2008079:
                case -2008077:
                case -2008075:
                case -2008055:
                case -2008050:
                case -2008049:
                case -2008044:
                case -2008039:
                case -2008020:
                case -2008016:
                case -2008013:
                case -2008010:
                case -2008000:
                case -2003500:
                case -2002000:
                case -2001393:
                case -2001392:
                case -2001391:
                case -2001390:
                case -2001360:
                case -2001354:
                case -2001350:
                case -2001340:
                case -2001336:
                case -2001330:
                case -2001327:
                case -2001324:
                case -2001323:
                case -2001322:
                case -2001320:
                case -2001300:
                case -2001263:
                case -2001260:
                case -2001180:
                case -2001160:
                case -2001140:
                case -2001120:
                case -2001060:
                case -2001040:
                case -2001000:
                case -2000999:
                case -2000997:
                case -2000996:
                case -2000980:
                case -2000949:
                case -2000948:
                case -2000947:
                case -2000946:
                case -2000919:
                case -2000898:
                case -2000897:
                case -2000340:
                case -2000269:
                case -2000267:
                case -2000181:
                case -2000180:
                case -2000171:
                case -2000170:
                case -2000160:
                case -2000151:
                case -2000150:
                case -2000126:
                case -2000120:
                case -2000100:
                case -2000095:
                case -2000080:
                case -2000038:
                case -2000035:
                case -2000032:
                case -2000031:
                case -2000023:
                case -2000016:
                case -2000014:
                case -2000011:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Whatever BuiltInCategory the helper returns for Cat is checked against the same 90-value
        /// list, so both overloads agree for equivalent inputs.
        /// </summary>
        public static bool IsCategorySOLMEREN(Category Cat)
        {
            return IsCategorySOLMEREN(SetSOLMERENMain.GetBuiltInCategory(Cat));
        }

        public static bool IsCategoryContainFabric(BuiltInCategory bCat)
        {
            // Each of these 11 values also appears in the IsCategorySOLMEREN list. So a true
            // result here means IsCategorySOLMEREN is also true for the same category, while the
            // reverse does not hold: -2000011 passes both, but -2009038 passes only the broad
            // test.
            var num = (int) bCat;
            switch (num)
            {
                case -2001330:
                case -2001327:
                case -2001324:
                case -2001323:
                case -2001322:
                case -2001320:
                case -2001300:
                case -2001263:
                case -2000100:
                case -2000032:
                case -2000011:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// This overload converts Cat with the same helper as the broad test, so a given Category
        /// maps to the same BuiltInCategory in both checks.
        /// </summary>
        public static bool IsCategoryContainFabric(Category Cat)
        {
            return IsCategoryContainFabric(SetSOLMERENMain.GetBuiltInCategory(Cat));
        }
    }
}
