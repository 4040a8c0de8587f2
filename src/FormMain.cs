/*
 * Main window that turns a chosen FSDB file into a KML file beside it. Picking a file or editing
 * the path box sets kmlFilename to that path plus .kml. Create parses the FSDB XML into a fresh
 * Competition and calls writeKml with that name, and View opens the written file. The View button
 * is enabled only by checks that the KML file exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace FS2KML
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Built by appending .kml to the input path, so comp.fsdb becomes comp.fsdb.kml. The
        /// select, edit, create and view handlers all use it.
        /// </summary>
        private string kmlFilename = string.Empty;
        /// <summary>
        /// Replaced with a new Competition on each Create, so a second run starts from an empty
        /// task list.
        /// </summary>
        private Competition comp;

        public FormMain()
        {
            InitializeComponent();
        }

        private void buttonView_Click(object sender, EventArgs e)
        {
            // Hands the KML path to Process.Start. The button is enabled only when the file
            // existed at the last check.
            Process.Start(kmlFilename);
        }

        private void buttonGo_Click(object sender, EventArgs e)
        {
            //Open and read the FSDB file...

            XmlReader fsdb = XmlReader.Create(textBoxFSDB.Text);
            // Set from an FsTask start element until its end element. FsTaskDefinition and
            // FsTurnpoint are read only while it is set.
            bool intask = false;

            comp = new Competition();
            comp.details.tasks = new List<Competition.taskDefinition>();

            // Forward-only scan. Competition attributes, tasks and turnpoints are picked up as
            // their elements stream past. The reader is disposed once the scan ends or throws, so
            // the input file is not left open.
            using (fsdb)
            while (fsdb.Read())
            {
                if (fsdb.NodeType == XmlNodeType.Element && fsdb.Name == "FsCompetition")
                {
                    if (fsdb.HasAttributes)
                    {
                        comp.details.compName = fsdb.GetAttribute("name");
                        comp.details.compLocation = fsdb.GetAttribute("location");
                    }
                }
                if (fsdb.NodeType == XmlNodeType.Element && fsdb.Name == "FsTask")
                {
                    // Each FsTask start element begins a task, and its end element clears the flag.
                    intask = true;
                }

                // The flag is set above before this test, so the FsTask start element itself
                // reaches the Element case and creates its task there.
                if (intask)
                {
                    switch (fsdb.NodeType)
                    {
                        case XmlNodeType.EndElement: //only track the top level XML tags
                            if (fsdb.Name == "FsTask")
                                intask = false;
                            break;
                        case XmlNodeType.Element:
                            // Elements without attributes are skipped, since every value used here
                            // comes from attributes.
                            if (fsdb.HasAttributes)
                            {
                                if (fsdb.Name == "FsTask")
                                {
                                    Competition.taskDefinition task = new Competition.taskDefinition();
                                    task.taskName = fsdb.GetAttribute("id");
                                    task.taskLocation = fsdb.GetAttribute("name");

                                    task.waypoints = new List<Competition.taskWaypoint>();

                                    comp.details.tasks.Add(task);
                                }
                                if (fsdb.Name == "FsTaskDefinition")
                                {
                                    // The List indexer returns a copy of the struct, so the last
                                    // task is taken out, updated and added back at the same end
                                    // position. Assigning tasks[pos].ss directly would not
                                    // compile.
                                    int pos = comp.details.tasks.Count - 1;
                                    Competition.taskDefinition task = comp.details.tasks[pos];

                                    comp.details.tasks.RemoveAt(pos);

                                    // A missing attribute gives 0 through Convert.ToInt32(null).
                                    // Non-numeric text throws FormatException, which ends the
                                    // scan.
                                    task.ss = Convert.ToInt32(fsdb.GetAttribute("ss"));
                                    task.es = Convert.ToInt32(fsdb.GetAttribute("es"));
                                    task.groundstart = Convert.ToInt32(fsdb.GetAttribute("groundstart"));
                                    task.goal = fsdb.GetAttribute("goal");
                                    comp.details.tasks.Add(task);
                                }

                                if (fsdb.Name == "FsTurnpoint")
                                {
                                    // Turnpoints attach to the most recently added task, which is
                                    // the enclosing FsTask.
                                    int pos = comp.details.tasks.Count - 1;
                                    Competition.taskWaypoint waypoint = new Competition.taskWaypoint();

                                    waypoint.wptname = fsdb.GetAttribute("id");
                                    // The file's coordinates are dot-decimal whatever the user's culture.
                                    waypoint.lat = Convert.ToDouble(fsdb.GetAttribute("lat"), CultureInfo.InvariantCulture);
                                    waypoint.lon = Convert.ToDouble(fsdb.GetAttribute("lon"), CultureInfo.InvariantCulture);
                                    waypoint.radius = Convert.ToInt32(fsdb.GetAttribute("radius"));
                                    waypoint.open = fsdb.GetAttribute("open");
                                    waypoint.close = fsdb.GetAttribute("close");

                                    //Ugly but it works...

                                    comp.details.tasks[pos].waypoints.Add(waypoint);
                                }
                            }
                            break;
                    }
                }
            }
            // Runs after the reader is closed, using the kmlFilename from the last path selection
            // or edit.
            comp.writeKml(kmlFilename);

            buttonView.Enabled = File.Exists(kmlFilename);
        }

        /// <summary>
        /// If the dialog is cancelled, kmlFilename keeps its old value and View is checked against
        /// it again.
        /// </summary>
        private void buttonSelectFSDB_Click(object sender, EventArgs e)
        {
            if (openFileDialogFSDB.ShowDialog() == DialogResult.OK)
            {
                textBoxFSDB.Text = openFileDialogFSDB.FileName;
                kmlFilename = openFileDialogFSDB.FileName + ".kml";
            }

            buttonView.Enabled = File.Exists(kmlFilename);
        }

        private void textBoxFSDB_TextChanged(object sender, EventArgs e)
        {
            // Runs on every edit, so View follows whether a KML file already exists for the path
            // being typed.
            kmlFilename = textBoxFSDB.Text + ".kml";
            buttonView.Enabled = File.Exists(kmlFilename);
        }
    }
}
