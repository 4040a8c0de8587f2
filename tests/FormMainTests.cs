/*
 * Tests that the WinForms form turns a competition .fsdb XML file into a KML file written beside
 * it, at the .fsdb path plus ".kml". Each test writes a small .fsdb into a temp folder, shows
 * FormMain, supplies the path by typing it or through the file dialog, and clicks buttonGo. The
 * test then loads the KML and checks the competition folder and the task folders. For each
 * turnpoint it checks a 31-vertex circle whose vertices lie within 1 m of the radius, and it
 * checks a route line at altitude 1000. xUnit builds a new instance per test, so the folder is
 * created before each test and deleted with its contents afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace FS2KML.Tests
{
    /// <summary>
    /// Drives the real FormMain as the program does: the form is shown, its controls are found
    /// by name, and its buttons are clicked.
    /// </summary>
    public class FormMainTests : IDisposable
    {
        /// <summary>
        /// Every element lookup must be qualified with this namespace, or Element returns null and
        /// Elements returns nothing.
        /// </summary>
        static readonly XNamespace kml = "http://www.opengis.net/kml/2.2";
        // One fixed folder: the file dialog reopens in the folder it last picked from, so that
        // folder must exist again on the next run.
        readonly string dir = Path.Combine(Path.GetTempPath(), "fs2kml-tests");
        /// <summary>
        /// The generated KML is expected at this path with ".kml" appended, e.g. comp.fsdb.kml.
        /// </summary>
        readonly string fsdbPath;

        public FormMainTests()
        {
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(dir);
            fsdbPath = Path.Combine(dir, "comp.fsdb");
        }

        public void Dispose()
        {
            // The recursive delete also removes the generated .kml; a leftover one would make
            // buttonView start enabled in the dialog test.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Invariant formatting writes 46.7531 with a dot under any current culture, which the
        /// de-DE test relies on; open and close are fixed so AssertTurnpoint can expect "12:00 -
        /// 18:00".
        /// </summary>
        static string Turnpoint(string id, double lat, double lon, int radius)
        {
            return string.Format(CultureInfo.InvariantCulture,
                "<FsTurnpoint id=\"{0}\" lat=\"{1}\" lon=\"{2}\" radius=\"{3}\" open=\"12:00\" close=\"18:00\" />",
                id, lat, lon, radius);
        }

        static string Task(string id, string name, params string[] turnpoints)
        {
            // With no turnpoints, Join yields an empty string and the task definition is empty; id
            // and name are inserted unescaped, so they must not contain quotes or '<'.
            return "<FsTask id=\"" + id + "\" name=\"" + name + "\">\n"
                + "<FsTaskDefinition ss=\"1\" es=\"2\" groundstart=\"0\" goal=\"CYLINDER\">\n"
                + string.Join("\n", turnpoints) + "\n</FsTaskDefinition>\n</FsTask>\n";
        }

        void WriteFsdb(params string[] tasks)
        {
            // The competition name and location come back as the competition folder's name and
            // description.
            File.WriteAllText(fsdbPath, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Fs>\n"
                + "<FsCompetition name=\"Test Open\" location=\"Greifenburg\">\n<FsTasks>\n"
                + string.Concat(tasks) + "</FsTasks>\n</FsCompetition>\n</Fs>\n");
        }

        static FormMain ShowForm()
        {
            // Show is non-modal, so the test keeps its own thread and can click controls directly;
            // callers dispose the form.
            FormMain form = new FormMain();
            form.Show();
            return form;
        }

        /// <summary>
        /// Looks up only top-level controls by Name; the cast throws for a non-button, and
        /// PerformClick runs the Click handler synchronously.
        /// </summary>
        static void Click(Form form, string name)
        {
            ((Button)form.Controls[name]).PerformClick();
        }

        /// <summary>Types the .fsdb path, clicks Create and returns the task Folders of the KML.</summary>
        XElement[] Create()
        {
            // The form is disposed before the KML is read, so the click must already have written
            // the file.
            using (FormMain form = ShowForm())
            {
                form.Controls["textBoxFSDB"].Text = fsdbPath;
                Click(form, "buttonGo");
            }
            // The root's Folder is the competition, and its child Folders are the tasks in
            // document order.
            return XDocument.Load(fsdbPath + ".kml").Root.Element(kml + "Folder").Elements(kml + "Folder").ToArray();
        }

        static double[][] Coordinates(XElement parent)
        {
            // Single throws unless exactly one coordinates element exists; each line
            // "13.1809,46.7531,1000" parses to [13.1809, 46.7531, 1000].
            return parent.Descendants(kml + "coordinates").Single().Value
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
                .ToArray();
        }

        static void AssertTurnpoint(XElement folder, string id, double lat, double lon, int radius)
        {
            XElement placemark = folder.Elements(kml + "Placemark").Single(p => p.Element(kml + "name").Value == id);
            Assert.Equal("12:00 - 18:00", placemark.Element(kml + "description").Value);

            double[][] ring = Coordinates(placemark.Descendants(kml + "Polygon").Single());
            // The circle ring must have exactly 31 vertices.
            Assert.Equal(31, ring.Length);
            foreach (double[] vertex in ring)
            {
                Assert.Equal(3, vertex.Length);
                // Vertices are lon,lat,alt, so vertex[1] is the latitude; each vertex must lie
                // within ±1 m of the radius from the centre.
                Assert.InRange(Distance(lat, lon, vertex[1], vertex[0]), radius - 1.0, radius + 1.0);
            }
            // The placemark's point sits on the centre at altitude 0.
            Assert.Equal(new[] { new[] { lon, lat, 0.0 } }, Coordinates(placemark.Descendants(kml + "Point").Single()));
        }

        static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            // Haversine distance on a sphere with radius 6378137 m; r converts degrees to radians,
            // so a latitude step of 0.001° gives about 111 m.
            double r = Math.PI / 180.0;
            double a = Math.Pow(Math.Sin((lat2 - lat1) * r / 2), 2)
                + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin((lon2 - lon1) * r / 2), 2);
            return 2 * 6378137.0 * Math.Asin(Math.Sqrt(a));
        }

        static XElement Route(XElement folder)
        {
            // Single fails if a task folder has no route placemark or has two.
            return folder.Elements(kml + "Placemark").Single(p => p.Element(kml + "name").Value == "route");
        }

        [Fact]
        public void Create_TypedPath_WritesAFolderPerTaskWithCylindersAndRoute()
        {
            WriteFsdb(
                Task("1", "Race to goal", Turnpoint("A01", 46.7531, 13.1809, 400), Turnpoint("B02", 46.8, 13.3, 1000)),
                Task("2", "Out and back", Turnpoint("C03", -33.5, -71.25, 2000), Turnpoint("D04", -33.6, -71.1, 3000)));

            using (FormMain form = ShowForm())
            {
                form.Controls["textBoxFSDB"].Text = fsdbPath;
                // No KML exists yet, so View is disabled until Create writes one.
                Assert.False(form.Controls["buttonView"].Enabled);

                Click(form, "buttonGo");

                Assert.True(form.Controls["buttonView"].Enabled);
            }

            XElement competition = XDocument.Load(fsdbPath + ".kml").Root.Element(kml + "Folder");
            Assert.Equal("Test Open", competition.Element(kml + "name").Value);
            Assert.Equal("Greifenburg", competition.Element(kml + "description").Value);

            XElement[] tasks = competition.Elements(kml + "Folder").ToArray();
            Assert.Equal(new[] { "1", "2" }, tasks.Select(t => t.Element(kml + "name").Value));
            Assert.Equal(new[] { "Race to goal", "Out and back" }, tasks.Select(t => t.Element(kml + "description").Value));
            // Only the first task folder is visible; later tasks are written hidden.
            Assert.Equal(new[] { "1", "0" }, tasks.Select(t => t.Element(kml + "visibility").Value));

            AssertTurnpoint(tasks[0], "A01", 46.7531, 13.1809, 400);
            AssertTurnpoint(tasks[0], "B02", 46.8, 13.3, 1000);
            AssertTurnpoint(tasks[1], "C03", -33.5, -71.25, 2000);
            AssertTurnpoint(tasks[1], "D04", -33.6, -71.1, 3000);

            // Route vertices follow the turnpoint order, each at altitude 1000.
            Assert.Equal(new[] { new[] { 13.1809, 46.7531, 1000 }, new[] { 13.3, 46.8, 1000 } },
                Coordinates(Route(tasks[0]).Element(kml + "LineString")));
            Assert.Equal(new[] { new[] { -71.25, -33.5, 1000 }, new[] { -71.1, -33.6, 1000 } },
                Coordinates(Route(tasks[1]).Element(kml + "LineString")));
        }

        [Fact]
        public void SelectFsdb_DialogPicksFile_SetsPathAndEnablesViewOnceKmlExists()
        {
            WriteFsdb(Task("1", "Race to goal", Turnpoint("A01", 46.7531, 13.1809, 400)));

            using (FormMain form = ShowForm())
            {
                // Pass 0 runs with no KML, so View stays disabled; the empty KML written at the
                // end makes pass 1 enable it, which shows that only the file's existence counts.
                for (int pass = 0; pass < 2; pass++)
                {
                    // The timer runs inside the dialog's own loop: it fills in the file name and clicks Open.
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
                    timer.Tick += delegate
                    {
                        // Any open form other than the main form is taken as the dialog; until one
                        // appears the tick returns and the timer keeps firing.
                        Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                        if (dialog == null)
                            return;
                        timer.Stop();
                        // The exact-type check skips subclasses and picks the editable file-name
                        // box.
                        dialog.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = fsdbPath;
                        dialog.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
                    };
                    timer.Start();

                    // PerformClick blocks while the modal dialog runs; the timer ticks inside the
                    // dialog's loop and closes it.
                    Click(form, "buttonSelectFSDB");
                    timer.Dispose();

                    Assert.Equal(fsdbPath, form.Controls["textBoxFSDB"].Text);
                    Assert.Equal(pass == 1, form.Controls["buttonView"].Enabled);

                    File.WriteAllText(fsdbPath + ".kml", "");
                }
            }
        }

        [Fact]
        public void Create_TaskWithoutTurnpoints_WritesEmptyRouteAndKeepsLaterTasks()
        {
            WriteFsdb(Task("1", "No course"), Task("2", "Race to goal", Turnpoint("A01", 46.7531, 13.1809, 400)));

            XElement[] tasks = Create();

            Assert.Equal(new[] { "1", "2" }, tasks.Select(t => t.Element(kml + "name").Value));
            // A task without turnpoints still gets a route placemark, but one with no LineString.
            Assert.Null(Route(tasks[0]).Element(kml + "LineString"));
            AssertTurnpoint(tasks[1], "A01", 46.7531, 13.1809, 400);
        }

        [Fact]
        public void Create_CommaDecimalCulture_ReadsAndWritesInvariantNumbers()
        {
            WriteFsdb(Task("1", "Race to goal", Turnpoint("A01", 46.7531, 13.1809, 400)));
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            XElement[] tasks;
            try
            {
                // de-DE uses a comma decimal separator, so culture-dependent parsing or writing of
                // 46.7531 would go wrong.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                tasks = Create();
            }
            finally
            {
                // Restoring in finally keeps the culture change from leaking into other tests on
                // this thread, even when Create throws.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            AssertTurnpoint(tasks[0], "A01", 46.7531, 13.1809, 400);
            Assert.Equal(new[] { new[] { 13.1809, 46.7531, 1000 } }, Coordinates(Route(tasks[0]).Element(kml + "LineString")));
        }

        [Fact]
        public void Create_AfterSelfClosingTaskAndNestedEndTags_TaskKeepsItsTurnpoints()
        {
            // Task 1 is self-closing with no definition, and A01 uses an explicit end tag; task 2
            // must still get both of its turnpoints.
            WriteFsdb("<FsTask id=\"1\" name=\"Cancelled\" />\n", Task("2", "Race to goal",
                Turnpoint("A01", 46.7531, 13.1809, 400).Replace(" />", "></FsTurnpoint>"), Turnpoint("B02", 46.8, 13.3, 1000)));

            XElement[] tasks = Create();

            Assert.Equal(new[] { "1", "2" }, tasks.Select(t => t.Element(kml + "name").Value));
            AssertTurnpoint(tasks[1], "A01", 46.7531, 13.1809, 400);
            AssertTurnpoint(tasks[1], "B02", 46.8, 13.3, 1000);
        }
    }
}
