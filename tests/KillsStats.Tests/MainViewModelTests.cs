/*
 * Checks that MainViewModel loads an mstats.dat file, which each test writes or deletes under
 * reframework/data below the test's base directory. The Write helper builds the file's JSON. A new
 * MainViewModel reads the file when it is constructed. The asserts then check its table rows, top
 * and bottom blocks, status text and load error. All tests share one file path, so each test sets
 * the file's state before it builds the view model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace KillsStats.Tests
{
    public class MainViewModelTests
    {
        private static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reframework", "data");
        private static readonly string DataPath = Path.Combine(DataDir, "mstats.dat");

        /// <summary>
        /// xUnit makes a new instance for each test, so the directory always exists before a test
        /// writes or deletes the file.
        /// </summary>
        public MainViewModelTests() => Directory.CreateDirectory(DataDir);

        /// <summary>
        /// Writes mstats.dat as the game's script does: every count and the sum stored with 654321
        /// added. Without kinds the file has no kbk.
        /// </summary>
        private static void Write(int tk, int ne, int bk, int cr, params (string key, int count)[] kinds)
        {
            int offset = 654321;
            // The sum includes the kind counts as well as the four totals. A file written here
            // therefore passes the sum check whose failure shows up as Read error [2].
            int sum = tk + ne + bk + cr + kinds.Sum(k => k.count);
            string kbk = kinds.Length == 0 ? "" :
                ", \"kbk\": {" + string.Join(", ", kinds.Select(k => $"\"{k.key}\": {k.count + offset}")) + "}";
            // Doubled braces put literal braces into the interpolated JSON, and kbk sits between
            // cr and sum. For example, tk 10 is stored as 654331.
            File.WriteAllText(DataPath, $"{{\"tk\": {tk + offset}, \"ne\": {ne + offset}, \"bk\": {bk + offset}, \"cr\": {cr + offset}{kbk}, \"sum\": {sum + offset}}}");
        }

        [Fact]
        public void GoodFileFillsTableInOrder()
        {
            // The counts 400, 60 and 2 appear among the expected row values, while 7 appears in
            // none of them.
            Write(3200, 950, 45, 5, ("200000", 400), ("200003", 60), ("81109", 2), ("999999", 7));
            var vm = new MainViewModel();

            Assert.Null(vm.LoadError);
            Assert.StartsWith("Updated: ", vm.StatusText);
            // The blank name and value mark one spacer row. The four rows after it hold the ne,
            // bk, tk and cr totals.
            Assert.Equal(new[] { "Villagers", "Cultists", "Combatants", "Chainsaws", "Novistador", "Garrador", "Plaga-Spider",
                "Brute", "Armadura", "Giant Chainsaw Man", "", "Basic enemies", "Bosses", "Total kills", "Completed Runs" },
                vm.TableRows.Select(r => r.DisplayName));
            Assert.Equal(new[] { "400", "0", "0", "60", "0", "0", "0", "0", "0", "2", "", "950", "45", "3200", "5" },
                vm.TableRows.Select(r => r.Value));
            Assert.Equal("Chainsaw Man, Boss Slayer, Maniac", vm.TableRows[3].Tdesc);
            Assert.Equal("/icoons/villager.jpg", vm.TableRows[0].Image);
            Assert.Equal("/icoons/default.jpg", vm.TableRows[12].Image);
        }

        [Fact]
        public void BlocksAddUpKinds()
        {
            // The expected block values are 210 = 90 + 100 + 20 for the first block and 62 = 60 +
            // 2 for the second.
            Write(0, 0, 0, 0, ("200005", 90), ("200009", 100), ("200016", 20), ("81109", 2), ("200003", 60));
            var vm = new MainViewModel();
            Assert.Equal(new[] { "Exterminator", "Chainsaw Man", "Maniac", "Hellhound" }, vm.BottomBlocks.Select(b => b.Title));
            Assert.Equal(210, vm.BottomBlocks[0].Value);
            Assert.Equal("/medals/plaga_II_silver.png", vm.BottomBlocks[0].ImagePath);
            Assert.Equal(62, vm.BottomBlocks[1].Value);
        }

        /// <summary>
        /// Each pair tests one count just below a tier and one exactly on it. For bk, 29 keeps the
        /// default image and 30 reaches tier III.
        /// </summary>
        [Theory]
        [InlineData("bk", 29, "/new/default.png")]
        [InlineData("bk", 30, "/new/boss_killer_III.png")]
        [InlineData("bk", 60, "/new/boss_killer_II.png")]
        [InlineData("bk", 100, "/new/boss_killer_I.png")]
        [InlineData("ne", 299, "/new/default.png")]
        [InlineData("ne", 300, "/new/normal_enemies_III.png")]
        [InlineData("ne", 900, "/new/normal_enemies_II.png")]
        [InlineData("ne", 1500, "/new/normal_enemies_I.png")]
        [InlineData("tk", 499, "/medals/default.png")]
        [InlineData("tk", 500, "/medals/maniac_III_bronze.png")]
        [InlineData("tk", 1500, "/medals/maniac_II_silver.png")]
        [InlineData("tk", 3000, "/medals/maniac_I_gold.png")]
        public void BlockTierEdges(string key, int count, string image)
        {
            Write(key == "tk" ? count : 0, key == "ne" ? count : 0, key == "bk" ? count : 0, 0);
            var vm = new MainViewModel();
            // bk feeds the first top block, ne the second top block, and tk the third bottom
            // block.
            StatBlock block = key == "bk" ? vm.TopBlocks[0] : key == "ne" ? vm.TopBlocks[1] : vm.BottomBlocks[2];
            Assert.Equal(count, block.Value);
            Assert.Equal(image, block.ImagePath);
        }

        [Theory]
        [InlineData(null, "Read error [0]")]
        [InlineData("", "Read error [1]")]
        [InlineData("{\"tk\": 654331, \"ne\": 654321, \"bk\": 654321, \"cr\": 654321, \"sum\": 654332}", "Read error [2]")]
        [InlineData("[1]", "Read error [3]")]
        public void BadFileGivesReadErrorAndZeroCounts(string text, string error)
        {
            if (text == null)
                File.Delete(DataPath);
            else
                File.WriteAllText(DataPath, text);
            var vm = new MainViewModel();

            Assert.Equal(error, vm.LoadError);
            Assert.Equal("Failed to load data", vm.StatusText);
            Assert.Equal(15, vm.TableRows.Count);
            // The spacer row keeps its empty value, and every other row falls back to zero.
            Assert.All(vm.TableRows, r => Assert.Contains(r.Value, new[] { "0", "" }));
            Assert.All(vm.TopBlocks.Concat(vm.BottomBlocks), b => Assert.Equal(0, b.Value));
        }

        [Fact]
        public void CheckReloadsBlocksInPlace()
        {
            // With no file the first load fails, so this test checks that Reload recovers from a
            // failed state.
            File.Delete(DataPath);
            var vm = new MainViewModel();
            StatBlock bosses = vm.TopBlocks[0];
            var changed = new List<string>();
            bosses.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Write(0, 0, 45, 0);
            vm.Reload();

            Assert.Null(vm.LoadError);
            Assert.StartsWith("Updated: ", vm.StatusText);
            // Reload updates the existing block objects in place, so a handler attached before the
            // reload sees Value and then ImagePath change, in that order.
            Assert.Same(bosses, vm.TopBlocks[0]);
            Assert.Equal(2, vm.TopBlocks.Count);
            Assert.Equal(new[] { "Value", "ImagePath" }, changed);
            Assert.Equal(15, vm.TableRows.Count);
            // Row 12 is the Bosses row, which is filled from bk.
            Assert.Equal("45", vm.TableRows[12].Value);
        }

        [Fact]
        public void FileWithoutKindsLoadsWhenTotalsAddUp()
        {
            // Without kbk, the stored sum of 18 equals 10 + 5 + 2 + 1, so the load passes and
            // every kind row reads zero.
            Write(10, 5, 2, 1);
            var vm = new MainViewModel();

            Assert.Null(vm.LoadError);
            Assert.Equal("10", vm.TableRows[13].Value);
            Assert.Equal("0", vm.TableRows[0].Value);
        }
    }
}
