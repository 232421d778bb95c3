/*
 * Reads a kill-statistics file from the application folder, checks it, and shows the counts in a
 * WPF window as a table and as medal tiles. MainWindow creates one MainViewModel and binds to it.
 * The view model's constructor and every Reload call read the file through LoadStats, which
 * removes a fixed offset from each stored number and rejects the data unless its sum field matches
 * the recomputed total. Reload then rebuilds TableRows from scratch, updates the two tile
 * collections in place, and sets StatusText from LoadError.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;

namespace KillsStats
{
    /// <summary>Interaction logic for App.xaml</summary>
    public partial class App : Application
    {
    }
}

namespace KillsStats
{
    /// <summary>
    /// Used both for the raw values deserialized from the file and, after LoadStats, for the
    /// offset-corrected counts. kbk maps per-kind keys, the ones listed in DisplayNames, to counts.
    /// The constructor gives kbk an empty dictionary, so GetKind also works on the default instance
    /// returned after a failed load.
    /// </summary>
    public class StatsData
    {
        public int bk { get; set; }

        public Dictionary<string, int> kbk { get; set; }

        public int ne { get; set; }

        /// <summary>
        /// Not part of the checksum, and LoadStats does not copy it into the object it returns.
        /// </summary>
        public long timestamp { get; set; }

        public int tk { get; set; }

        public int cr { get; set; }

        /// <summary>
        /// Check value: once the offset is removed, it must equal tk + ne + bk + cr plus every kbk
        /// count, or the whole load is rejected.
        /// </summary>
        public int sum { get; set; }

        public StatsData() => kbk = new Dictionary<string, int>();
    }

    /// <summary>
    /// One medal tile. Each setter returns early on an equal value, so PropertyChanged fires only
    /// on a real change; this matters because EnsureBlock reassigns all four properties on every
    /// reload.
    /// </summary>
    public class StatBlock : INotifyPropertyChanged
    {
        private string _imagePath = "";
        private string _title = "";
        private string _desc = "";
        private int _value;

        public string ImagePath
        {
            get => _imagePath;
            set
            {
                if (_imagePath == value) return;
                _imagePath = value;
                OnPropertyChanged(nameof(ImagePath));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title == value) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Desc
        {
            get => _desc;
            set
            {
                if (_desc == value) return;
                _desc = value;
                OnPropertyChanged(nameof(Desc));
            }
        }

        public int Value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass nameof explicitly, so the CallerMemberName default is not relied on.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
          => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Plain table row without change notification, so the table is refreshed by replacing rows
    /// rather than editing them.
    /// </summary>
    public class StatRow
    {
        public string DisplayName { get; set; }

        public string Value { get; set; }

        public string Tvalues { get; set; }

        public string Tdesc { get; set; }

        public string Image { get; set; }
        /// <summary>
        /// Only DisplayName is set here; the other properties stay null.
        /// </summary>
        public StatRow() => this.DisplayName = "";

        public StatRow(string displayName, string value, string tvalues, string tdesc, string image)
        {
            this.DisplayName = displayName;
            this.Value = value;
            this.Tvalues = tvalues;
            this.Tdesc = tdesc;
            this.Image = image;
        }
    }

    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved against the executable's base directory, not the current working directory.
        /// </summary>
        private const string JsonRelativePath = "reframework\\data\\mstats.dat";
        private string _loadError;
        //Medals
        public static int[] boss_killer_ach_values = { 30, 60, 100 };
        public static int[] normal_enemies_ach_values = { 300, 900, 1500 };
        public static int[] plaga_ach_values = { 100, 200, 350 };
        public static int[] chainsaw_ach_values = { 50, 100, 200 };
        public static int[] maniac_ach_values = { 500, 1500, 3000 };
        public static int[] completed_runs_ach_values = { 10, 30, 90 };

        /// <summary>
        /// BuildBlocks fills two top tiles and four bottom tiles by fixed index.
        /// </summary>
        public ObservableCollection<StatBlock> TopBlocks { get; private set; }

        public ObservableCollection<StatBlock> BottomBlocks { get; private set; }

        public ObservableCollection<StatRow> TableRows { get; private set; }
        /// <summary>
        /// Null or empty means the most recent LoadStats succeeded; Reload reads it to pick the
        /// status text.
        /// </summary>
        public string LoadError
        {
            get => _loadError;
            private set
            {
                _loadError = value;
                OnPropertyChanged(nameof(LoadError));
            }
        }

        private string _statusText = "...";

        public string StatusText
        {
            get => _statusText;
            private set
            {
                _statusText = value;
                OnPropertyChanged(nameof(StatusText));
            }
        }

        /// <summary>
        /// Ordinal lookup, so keys must match exactly; a key not found here is shown as the raw
        /// key.
        /// </summary>
        private static readonly Dictionary<string, string> DisplayNames = new Dictionary<string, string>(StringComparer.Ordinal)
    {
      {
        "bk",
        "Bosses"
      },
      {
        "ne",
        "Basic enemies"
      },
      {
        "tk",
        "Total kills"
      },
      {
        "cr",
        "Completed Runs"
      },
      {
        "200000",
        "Villagers"
      },
      {
        "200001",
        "Cultists"
      },
      {
        "200002",
        "Combatants"
      },
      {
        "200003",
        "Chainsaws"
      },
      {
        "200005",
        "Novistador"
      },
      {
        "200008",
        "Garrador"
      },
      {
        "200009",
        "Plaga-Spider"
      },
      {
        "200010",
        "Brute"
      },
      {
        "200016",
        "Armadura"
      },
      {
        "81109",
        "Giant Chainsaw Man"
      }
    };

        /// <summary>
        /// Fixes which rows appear and in what order. kbk entries not listed here still count
        /// toward the checksum but get no row.
        /// </summary>
        private static readonly string[] TableOrder = new string[]
            {
        "200000",
        "200001",
        "200002",
        "200003",
        "200005",
        "200008",
        "200009",
        "200010",
        "200016",
        "81109",
        "ne",
        "bk",
        "tk",
        "cr"
            };

        /// <summary>
        /// The collections must exist before Reload, because Reload writes into them rather than
        /// replacing them.
        /// </summary>
        public MainViewModel()
        {
            this.TopBlocks = new ObservableCollection<StatBlock>();
            this.BottomBlocks = new ObservableCollection<StatBlock>();
            this.TableRows = new ObservableCollection<StatRow>();
            this.Reload();
        }

        /// <summary>
        /// A failed load still runs both builders on an empty StatsData, so the UI shows zeros and
        /// default images instead of stale numbers.
        /// </summary>
        public void Reload()
        {
            StatsData data = this.LoadStats();
            // Rows are cleared because BuildTable only appends; without this, each reload would
            // duplicate the table.
            this.TableRows.Clear();
            this.BuildTable(data);
            this.BuildBlocks(data);
            if (string.IsNullOrEmpty(this.LoadError))
                this.StatusText = "Updated: " + DateTime.Now.ToString("HH:mm:ss");
            else
                this.StatusText = "Failed to load data";
        }

        /// <summary>
        /// Tile slots are fixed by index, so a given tile keeps the same StatBlock object across
        /// reloads.
        /// </summary>
        private void BuildBlocks(StatsData s)
        {
            EnsureBlock(this.TopBlocks, 0, "Boss Slayer", $"Kill a certain number of bosses \n[{boss_killer_ach_values[0]}, {boss_killer_ach_values[1]}, {boss_killer_ach_values[2]}]", s.bk, GetBossImage(s.bk));
            EnsureBlock(this.TopBlocks, 1, "Proffesional", $"Kill a certain number of basic enemies \n[{normal_enemies_ach_values[0]}, {normal_enemies_ach_values[1]}, {normal_enemies_ach_values[2]}]", s.ne, GetNormalImage(s.ne));

            // Example: 40 + 30 + 35 = 105 gives the plaga bronze medal, since 100 <= 105 < 200.
            int plaga_n = GetKind(s, "200005") + GetKind(s, "200009") + GetKind(s, "200016");
            EnsureBlock(this.BottomBlocks, 0, "Exterminator", $"Destroy: Novistador, Plaga-Spider, Armadura \n[{plaga_ach_values[0]}, {plaga_ach_values[1]}, {plaga_ach_values[2]}]", plaga_n, GetMedalImage(plaga_n, "plaga"));

            // Counts from both chainsaw keys are added into one total.
            int chainsaw_n = GetKind(s, "81109") + GetKind(s, "200003");
            EnsureBlock(this.BottomBlocks, 1, "Chainsaw Man", $"Kill a certain number of enemies with chainsaws \n[{chainsaw_ach_values[0]}, {chainsaw_ach_values[1]}, {chainsaw_ach_values[2]}]", chainsaw_n, GetMedalImage(chainsaw_n, "chainsaw"));

            EnsureBlock(this.BottomBlocks, 2, "Maniac", $"Kill a certain number of enemies of any type \n[{maniac_ach_values[0]}, {maniac_ach_values[1]}, {maniac_ach_values[2]}]", s.tk, GetMedalImage(s.tk, "maniac"));
            EnsureBlock(this.BottomBlocks, 3, "Hellhound", $"Complete successful runs \n[{completed_runs_ach_values[0]}, {completed_runs_ach_values[1]}, {completed_runs_ach_values[2]}]", s.cr, GetMedalImage(s.cr, "completed_runs"));
        }

        /// <summary>
        /// Reuses the existing tile at index when there is one, so bound UI elements update through
        /// PropertyChanged; otherwise it appends. This relies on indexes being filled in order 0,
        /// 1, 2…, which BuildBlocks does.
        /// </summary>
        private static void EnsureBlock(
          ObservableCollection<StatBlock> coll,
          int index,
          string title,
          string desc,
          int value,
          string imagePath)
        {
            if (index < coll.Count)
            {
                StatBlock statBlock = coll[index];
                statBlock.Title = title;
                statBlock.Desc = desc;
                statBlock.Value = value;
                statBlock.ImagePath = imagePath;
            }
            else
                coll.Add(new StatBlock()
                {
                    Title = title,
                    Desc = desc,
                    Value = value,
                    ImagePath = imagePath
                });
        }

        /// <summary>
        /// Makes one row per TableOrder key. The four aggregate keys read the StatsData fields, and
        /// the rest read kbk through GetKind.
        /// </summary>
        private void BuildTable(StatsData s)
        {
            // KEYS BEING PRINTED
            // "200000", Villagers
            // "200001", Cultists
            // "200002", Combatants
            // "200003", Chainsaws
            // "200005", Novistador
            // "200008", Garrador
            // "200009", Plaga-Spider
            // "200010", Brute
            // "200016", Armadura
            // "81109", Giant Chainsaw Man
            // "ne", Basic enemies
            // "bk", Bosses
            // "tk", Total kills
            // "cr", Completed Runs
            foreach (string key in TableOrder)
            {
                string tdesc, tvalues, image;
                int count;
                // Aggregate rows all share the default icon; tdesc names the medal tiles the count
                // contributes to.
                if (key == "bk")
                {
                    count = s.bk;
                    tvalues = "";
                    tdesc = "Boss Slayer, Maniac";
                    image = "/icoons/default.jpg";
                }
                else if (key == "ne")
                {
                    count = s.ne;
                    tvalues = "";
                    tdesc = "Professional, Maniac";
                    image = "/icoons/default.jpg";
                }
                else if (key == "tk")
                {
                    count = s.tk;
                    tvalues = "";
                    tdesc = "Maniac";
                    image = "/icoons/default.jpg";
                }
                else if (key == "cr")
                {
                    count = s.cr;
                    tvalues = "";
                    tdesc = "Hellhound";
                    image = "/icoons/default.jpg";
                }
                else
                {
                    // Missing kinds show as 0 rather than being skipped.
                    count = GetKind(s, key);
                    tvalues = "";
                    switch (key) {
                        case "200000": tdesc = "Professional, Maniac"; image = "/icoons/villager.jpg"; break;
                        case "200001": tdesc = "Professional, Maniac"; image = "/icoons/zealot.jpg"; break;
                        case "200002": tdesc = "Professional, Maniac"; image = "/icoons/combatant.jpg"; break;
                        case "200003": tdesc = "Chainsaw Man, Boss Slayer, Maniac"; image = "/icoons/chainsaw.jpg"; break;
                        case "200005": tdesc = "Professional, Exterminator, Maniac"; image = "/icoons/novistador.jpg"; break;
                        case "200008": tdesc = "Boss Slayer, Maniac"; image = "/icoons/garrador.jpg"; break;
                        case "200009": tdesc = "Professional, Exterminator, Maniac"; image = "/icoons/plaga.jpg"; break;
                        case "200010": tdesc = "Boss Slayer, Maniac"; image = "/icoons/brute.jpg"; break;
                        case "200016": tdesc = "Professional, Exterminator, Maniac"; image = "/icoons/armadura.jpg"; break;
                        case "81109": tdesc = "Chainsaw Man, Boss Slayer, Maniac"; image = "/icoons/super_salvador.jpg"; break;
                        // With the current TableOrder, every non-aggregate key has its own case,
                        // so this branch only runs if a new key is added to TableOrder without a
                        // case.
                        default: tdesc = "Professional, Maniac"; image = "/icoons/super_salvador.jpg"; break;
                    } 
                }

                string displayName;
                // Every key in TableOrder currently has an entry, so the fallback only matters for
                // keys added later.
                if (!DisplayNames.TryGetValue(key, out displayName))
                    displayName = key; // fallback: show the key as-is

                // Puts an empty row before "ne", separating the per-kind rows from the totals that
                // follow them in TableOrder.
                if (key == "ne")
                {
                    TableRows.Add(new StatRow("", "", "", "", ""));
                }
                TableRows.Add(new StatRow(displayName, count.ToString(), tvalues, tdesc, image));
            }
        }
        /// <summary>
        /// Returns 0 for a key absent from the file, so sums such as plaga_n never fail on missing
        /// kinds.
        /// </summary>
        private static int GetKind(StatsData s, string key)
        {
            return s.kbk.TryGetValue(key, out int count) ? count : 0;
        }

        /// <summary>
        /// Example: k = 45 matches 30 &lt;= 45 &lt; 60 and returns tier III; k = 100 returns tier
        /// I; k below 30, including negatives, returns the default image.
        /// </summary>
        static string GetBossImage(int k)
        {
            if (k >= boss_killer_ach_values[0] && k < boss_killer_ach_values[1])
                return "/new/boss_killer_III.png";
            if (k >= boss_killer_ach_values[1] && k < boss_killer_ach_values[2])
                return "/new/boss_killer_II.png";
            if (k >= boss_killer_ach_values[2])
                return "/new/boss_killer_I.png";
            return "/new/default.png";
        }

        /// <summary>
        /// Same tiering as GetBossImage, using the normal-enemy thresholds.
        /// </summary>
        static string GetNormalImage(int k)
        {
            if (k >= normal_enemies_ach_values[0] && k < normal_enemies_ach_values[1])
                return "/new/normal_enemies_III.png";
            if (k >= normal_enemies_ach_values[1] && k < normal_enemies_ach_values[2])
                return "/new/normal_enemies_II.png";
            if (k >= normal_enemies_ach_values[2])
                return "/new/normal_enemies_I.png";
            return "/new/default.png";
        }

        /// <summary>
        /// The name selects the threshold array and is also built into the file name. An
        /// unrecognised name, or a count below the first threshold, falls through to the default
        /// medal.
        /// </summary>
        static string GetMedalImage(int k, string name)
        {
            if (name == "plaga")
            {
                if (k >= plaga_ach_values[0] && k < plaga_ach_values[1])
                    return "/medals/" + name + "_III_bronze.png";
                if (k >= plaga_ach_values[1] && k < plaga_ach_values[2])
                    return "/medals/" + name + "_II_silver.png";
                if (k >= plaga_ach_values[2])
                    return "/medals/" + name + "_I_gold.png";
            }
            if (name == "chainsaw")
            {
                if (k >= chainsaw_ach_values[0] && k < chainsaw_ach_values[1])
                    return "/medals/" + name + "_III_bronze.png";
                if (k >= chainsaw_ach_values[1] && k < chainsaw_ach_values[2])
                    return "/medals/" + name + "_II_silver.png";
                if (k >= chainsaw_ach_values[2])
                    return "/medals/" + name + "_I_gold.png";
            }
            if (name == "maniac")
            {
                if (k >= maniac_ach_values[0] && k < maniac_ach_values[1])
                    return "/medals/" + name + "_III_bronze.png";
                if (k >= maniac_ach_values[1] && k < maniac_ach_values[2])
                    return "/medals/" + name + "_II_silver.png";
                if (k >= maniac_ach_values[2])
                    return "/medals/" + name + "_I_gold.png";
            }
            if (name == "completed_runs")
            {
                if (k >= completed_runs_ach_values[0] && k < completed_runs_ach_values[1])
                    return "/medals/" + name + "_III_bronze.png";
                if (k >= completed_runs_ach_values[1] && k < completed_runs_ach_values[2])
                    return "/medals/" + name + "_II_silver.png";
                if (k >= completed_runs_ach_values[2])
                    return "/medals/" + name + "_I_gold.png";
            }
            return "/medals/default.png";
        }

        /// <summary>
        /// Always returns a usable StatsData; every failure path sets LoadError to a distinct
        /// numbered message and returns an empty default instance.
        /// </summary>
        private StatsData LoadStats()
        {
            // Every stored number, including sum, is kept with this constant added, and it is
            // subtracted here to get the real count.
            int offsetk = 654321;
            // Cleared first, so a successful reload removes an earlier error message.
            this.LoadError = null;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, JsonRelativePath);
            try
            {
                // Missing file gives error [0].
                if (!File.Exists(path))
                {
                    this.LoadError = "Read error [0]";
                    return new StatsData();
                }

                // JavaScriptSerializer fills fields by property name; a field absent from the file
                // stays 0, which becomes -offsetk below and then usually fails the checksum.
                StatsData statsData = new JavaScriptSerializer().Deserialize<StatsData>(File.ReadAllText(path));
                // A deserialized null, for example a file holding only "null", gives error [1].
                if (statsData == null)
                {
                    this.LoadError = "Read error [1]";
                    return new StatsData();
                }

                // A fresh dictionary holds the corrected per-kind counts, so the raw deserialized
                // values are not mixed into the result.
                Dictionary<string, int> kinds = new Dictionary<string, int>();
                // A long keeps the running total of many kinds from overflowing.
                long kindsTotal = 0;

                // If kbk is absent or null in the file, no kinds are added and the total stays 0.
                if (statsData.kbk != null)
                {
                    foreach (KeyValuePair<string, int> keyValuePair in statsData.kbk)
                    {
                        int kills = keyValuePair.Value - offsetk;
                        kinds[keyValuePair.Key] = kills;
                        kindsTotal += kills;
                    }
                }

                int sum = statsData.sum - offsetk;

                int tk = statsData.tk - offsetk;
                int ne = statsData.ne - offsetk;
                int bk = statsData.bk - offsetk;
                int cr = statsData.cr - offsetk;

                // Example: tk 10, ne 5, bk 2, cr 1 and kinds totalling 8 give 26, so the stored
                // sum must be 654347 for the data to be accepted.
                long expectedSum = tk + ne + bk + cr + kindsTotal; // This guy verify that json data is not corrupted

                // The int sum is widened to long for the comparison; a mismatch gives error [2].
                if (sum != expectedSum)
                {
                    this.LoadError = "Read error [2]";
                    return new StatsData();
                }

                // Only the corrected values and the checked sum are returned.
                return new StatsData()
                {
                    tk = statsData.tk - offsetk,
                    ne = statsData.ne - offsetk,
                    bk = statsData.bk - offsetk,
                    cr = statsData.cr - offsetk,
                    kbk = kinds,
                    sum = sum
                };
            }
            catch (Exception)
            {
                // Any exception from reading or parsing, such as malformed JSON or an I/O failure,
                // gives error [3] instead of reaching the window.
                this.LoadError = "Read error [3]";
                return new StatsData();
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = null)
          => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

namespace KillsStats
{
    /// <summary>Interaction logic for MainWindow.xaml</summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The only view model; the check button reloads it in place instead of creating a new one.
        /// </summary>
        private readonly MainViewModel _vm;

        public MainWindow()
        {
            InitializeComponent();
            this._vm = new MainViewModel();
            // Set after InitializeComponent, so the XAML bindings resolve against the view model
            // once it exists; its constructor has already loaded data.
            this.DataContext = this._vm;
        }

        /// <summary>
        /// Re-reads the file and refreshes the table, tiles and status.
        /// </summary>
        private void CheckButton_Click(object sender, RoutedEventArgs e) => this._vm.Reload();

        /// <summary>
        /// Opens the link's URI with the system default handler. UseShellExecute is needed so
        /// Process.Start can open a URL rather than an executable.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri)
                {
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // Launch failures are shown to the user instead of escaping the event handler.
                MessageBox.Show("Error: " + ex.Message);
            }
            // Marks the navigation as handled whether or not the launch succeeded.
            e.Handled = true;
        }
    }
}
