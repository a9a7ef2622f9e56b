/*
 * Checks the description attribute on every platform enum value except three: each display name
 * parses back to its own value case-insensitively, each folder path starts and ends with a
 * backslash, and each executable name ends in .exe.
 */
using EltaRia.Core;
using System;
using System.Linq;
using Xunit;

namespace EltaRia.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void EveryShownPlatformHasItsComponentAndItsNameParsesBack()
        {
            // Distinct drops enum members that share one underlying value, so an alias is counted
            // and checked once.
            var shown = Enum.GetValues(typeof(PrintPlatEnums)).Cast<PrintPlatEnums>().Distinct()
                .Where(p => p != PrintPlatEnums.renrinix && p != PrintPlatEnums.万里牛自定义打印 && p != PrintPlatEnums.菜鸟缓存打印)
                .ToList();

            Assert.Equal(12, shown.Count);
            foreach (var plat in shown)
            {
                var attr = MyDescriptionAttribute.GetAttribute(plat);
                Assert.Equal(plat, (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums), attr.DisplayName, true));
                Assert.StartsWith("\\", attr.FilePath);
                Assert.EndsWith("\\", attr.FilePath);
                Assert.EndsWith(".exe", attr.ExeName);
            }
            Assert.Equal(2, MyDescriptionAttribute.GetAttribute(PrintPlatEnums.快手).AppProcessesNames.Split('|').Length);
            Assert.Null(MyDescriptionAttribute.GetAttribute(PrintPlatEnums.万里牛));
        }
    }
}
