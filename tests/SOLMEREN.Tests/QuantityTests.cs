/*
 * Tests Class1's lookups on the sample model. Select_Parameter finds a value by name,
 * CollectParametersForSOLMEREN builds the quantity text that GetDictionaryParameters turns into a
 * name-to-value map, ExistSOLMEREN tells whether an element has a key, and Paint reports painted
 * materials and their areas.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SOLMEREN.Tests
{
    // The parameter lookup and the quantity lines that the assign, export and copy jobs rest on.
    public class QuantityTests
    {
        /// <summary>
        /// Collects an element's lines in set mode with an empty string argument, wrapping the
        /// application in command data as a command receives it.
        /// </summary>
        static string Lines(UIApplication app, long id) =>
            Class1.CollectParametersForSOLMEREN(new ExternalCommandData { Application = app }, app.El(id), false, "", Class1.Action.set);

        [Fact]
        public void LookupTakesTheInstanceValueThenTheTypes()
        {
            var app = TestHost.Changed(m =>
            {
                // Type 1020 now carries a fire rating that only the type has, plus a mark that
                // instance 1030 also has.
                TestHost.Element(m, 1020)["Parameters"] = new JArray(new JObject { ["Name"] = "Огнестойкость", ["Value"] = "REI 120" }, new JObject { ["Name"] = "Марка", ["Value"] = "тип" });
            });
            Assert.Equal("REI 120", Class1.Select_Parameter(app.El(1030), "огнестойкость").AsString());
            // The instance's own mark wins over the type's, and names match regardless of letter
            // case.
            Assert.Equal("С-1", Class1.Select_Parameter(app.El(1030), "марка").AsString());
            Assert.Null(Class1.Select_Parameter(app.El(1030), "нет такого"));
        }

        [Fact]
        public void QuantitiesOfAWallAFloorAndARebar()
        {
            var app = TestHost.Open();
            var wall = Class1.GetDictionaryParameters(Lines(app, 1032));
            // Values are strings with a decimal comma: the wall's 18 m2 at 500 mm gives 9, the
            // floor's 24 at 200 mm gives 4,8, and the rebar's 20 bars of 2900 give 58000.
            Assert.Equal(("6000", "18", "9", "500", "380"), (wall["Длина"], wall["Площадь"], wall["Объем"], wall["Толщина"], wall["Толщина базового слоя"]));
            var floor = Class1.GetDictionaryParameters(Lines(app, 1041));
            Assert.Equal(("24", "4,8", "200", "20000"), (floor["Площадь"], floor["Объем"], floor["Толщина"], floor["Периметр"]));
            var rebar = Class1.GetDictionaryParameters(Lines(app, 1060));
            Assert.Equal(("58000", "20", "12"), (rebar["Длина"], rebar["Количество"], rebar["Диаметр"]));
        }

        [Fact]
        public void ACategoryThatCannotBeMeasuredGivesMinusOne()
        {
            var app = TestHost.Open();
            // Element 1001, which other tests use as a level, cannot be measured, so the text is
            // just -1 and a dialog says the key cannot be set.
            Assert.Equal("-1", Lines(app, 1001));
            Assert.Contains(TaskDialog.Shown, s => s.Contains("Невозможно назначить свойство"));
        }

        [Fact]
        public void AnElementHasAKeyWhenItsValueIsNotEmptyTheMarkIncluded()
        {
            var app = TestHost.Open();
            Assert.False(Class1.ExistSOLMEREN(app.El(1030)));
            app.Select(1030);
            app.Run(new LikeSetSOLMEREN());
            Assert.True(Class1.ExistSOLMEREN(app.El(1030)));
        }

        [Fact]
        public void PaintedAreaOfAWall()
        {
            var app = TestHost.Changed(m =>
            {
                TestHost.Element(m, 1031)["PaintMaterialIds"] = new JArray(1013);
                TestHost.Element(m, 1031)["PaintAreas"] = new JObject { ["1013"] = 12.5 };
            });
            Assert.Equal(1, Paint.IsPainted(app.El(1031), out var paints));
            Assert.Equal(12.5, Paint.GetAreaPaint(app.El(1031), paints[0]), 6);
            Assert.Equal(0, Paint.IsPainted(app.El(1030), out _));
        }
    }
}
