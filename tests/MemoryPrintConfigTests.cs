/*
 * Checks that print configs saved through MemoryPrintConfig load back in the order they were
 * saved, that saving an empty list leaves nothing to load, and that a config file holding text
 * that is not JSON loads as an empty list rather than throwing.
 */
using EltaRia.Core;
using EltaRia.Data;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace EltaRia.Tests
{
    public class MemoryPrintConfigTests
    {
        private static readonly string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "PrintConfig.txt");

        [Fact]
        public void SavedFoldersAreLoadedBackAndAnEmptyListClearsThem()
        {
            MemoryPrintConfig.SavePrintConfig(new List<PrintConfig>
            {
                new PrintConfig { PrintPlat = PrintPlatEnums.菜鸟, FolderPath = "/opt/cn" },
                new PrintConfig { PrintPlat = PrintPlatEnums.快手, FolderPath = "/opt/ks" }
            });

            var loaded = MemoryPrintConfig.LoadPrintConfig();

            Assert.Equal(2, loaded.Count);
            // Index 1 checks that the saved order is kept, not just the count.
            Assert.Equal(PrintPlatEnums.快手, loaded[1].PrintPlat);
            Assert.Equal("/opt/ks", loaded[1].FolderPath);

            MemoryPrintConfig.SavePrintConfig(new List<PrintConfig>());
            Assert.Empty(MemoryPrintConfig.LoadPrintConfig());
        }

        [Fact]
        public void ABrokenFileLoadsAsNoConfigs()
        {
            // The App_Data folder may not exist yet when this test runs first, and WriteAllText
            // would throw without it.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "not json");
            Assert.Empty(MemoryPrintConfig.LoadPrintConfig());
            File.Delete(file);
        }
    }
}
