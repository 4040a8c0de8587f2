/*
 * Holds a competition read from an FSDB file as plain structs (the competition, its tasks and each
 * task's turnpoints) and writes it out as KML. The caller fills details, including a non-null
 * tasks list, and then calls writeKml. writeKml streams one XmlWriter through nested folders: one
 * per task, one Placemark per turnpoint with a ring polygon and a centre point, and one route
 * Placemark that joins the turnpoints in list order. Circle vertices come from a great-circle
 * destination formula, so degrees go through deg2rad and rad2deg.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using System.Globalization;

namespace FS2KML
{
    class Competition
    {
        /// <summary>
        /// Top-level record. tasks holds the tasks in the order they were read, and writeKml
        /// iterates it with no null check, so it must be assigned first.
        /// </summary>
        public struct compDefinition
        {
            public string compName;
            public string compLocation;
            public List<taskDefinition> tasks;
        }

        /// <summary>
        /// A task record. writeKml reads only taskName, taskLocation and waypoints from it.
        /// </summary>
        public struct taskDefinition
        {
            public string taskName;
            public string taskLocation;

            public int ss;
            public int es;
            public int groundstart;
            public string goal;

            public List<taskWaypoint> waypoints;
        }

        /// <summary>
        /// A turnpoint with lat and lon in decimal degrees and radius in metres. open and close are
        /// kept as text and are only joined into the placemark description.
        /// </summary>
        public struct taskWaypoint
        {
            public string wptname;
            public double lat;
            public double lon;
            public int radius;
            public string open;
            public string close;
        }

        /// <summary>
        /// This is a field, not a property, so callers can assign members such as details.tasks
        /// directly without copying the struct out and back.
        /// </summary>
        public compDefinition details;

        private double deg2rad(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        private double rad2deg(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        /// <summary>
        /// Writes the whole file in one pass. The file at kmlFilename is created or replaced, and
        /// the using block closes it even when a step throws.
        /// </summary>
        public void writeKml(string kmlFilename)
        {

            XmlWriterSettings settings = new XmlWriterSettings();

            settings.Indent = true;
            settings.IndentChars = "  ";
            settings.NewLineChars = "\r\n";
            settings.NewLineHandling = NewLineHandling.Replace;
            
            using (XmlWriter writer = XmlWriter.Create(kmlFilename, settings))
            {
                writer.WriteStartDocument();

                // Only the root names the KML 2.2 namespace, and the unprefixed child elements are
                // written into it as the default namespace.
                writer.WriteStartElement("kml","http://www.opengis.net/kml/2.2");
                writer.WriteComment("Created by " + Process.GetCurrentProcess().MainWindowTitle);

                writer.WriteStartElement("Folder");

                writer.WriteElementString("name",details.compName);
                writer.WriteElementString("description",details.compLocation);
                writer.WriteElementString("open","1");

                // True only while the first task is written, so that task's folder, turnpoints and
                // route are visible and every later task is hidden.
                bool first=true;
                foreach (taskDefinition task in details.tasks)
                {
                    writer.WriteStartElement("Folder");

                    writer.WriteElementString("name", task.taskName);
                    writer.WriteElementString("description", task.taskLocation);
                    writer.WriteElementString("visibility", (first == true) ? "1" : "0"); //Instead of open...

                    string scratch = string.Empty;
                    double latcenter;
                    double loncenter;
                    double angle_of_radius;


                    foreach (taskWaypoint wpt in task.waypoints)
                    {
                        writer.WriteStartElement("Placemark");

                        writer.WriteElementString("name", wpt.wptname);
                        writer.WriteElementString("description", wpt.open + " - " + wpt.close);
                        writer.WriteElementString("visibility", (first == true) ? "1" : "0");

                        //Style iscosaurus rex... And you must include the style in output...

                        writer.WriteStartElement("Style");
                        writer.WriteElementString("geomScale", "0.5");
                        writer.WriteElementString("labelScale", "0.7");

                        writer.WriteStartElement("IconStyle");
                        writer.WriteElementString("color", "ff00ffff");
                        writer.WriteStartElement("Icon");
                        writer.WriteElementString("href", @"http://maps.google.com/mapfiles/kml/shapes/open-diamond.png");
                        writer.WriteEndElement(); //End icon
                        writer.WriteEndElement(); //End IconStyle

                        writer.WriteStartElement("PolyStyle");
                        writer.WriteAttributeString("id", "cylinder");
                        writer.WriteElementString("color", "600000ff");
                        writer.WriteEndElement(); //End PolyStyle

                        writer.WriteEndElement(); //End Style

                        writer.WriteStartElement("MultiGeometry");

                        //Cylinder time...

                        scratch = string.Empty;
                        
                        // Converts the centre to radians and turns the radius into an angular
                        // distance by dividing metres by the WGS84 equatorial radius; for example,
                        // 400 m gives about 6.27e-5 rad.
                        latcenter = deg2rad(wpt.lat);
                        loncenter = deg2rad(wpt.lon);
                        angle_of_radius = wpt.radius / 6378137.0;

                        writer.WriteStartElement("Polygon");
                        writer.WriteAttributeString("id", "cylinder");

                        writer.WriteElementString("altitudeMode", "relativeToGround");
                        writer.WriteElementString("extrude", "1");

                        writer.WriteStartElement("outerBoundaryIs");
                        writer.WriteStartElement("LinearRing");
                        writer.WriteAttributeString("id","linearring");

                        writer.WriteStartElement("coordinates");
                        writer.WriteString("\r\n");
                        double f;
                        double latres;
                        double lonres;

                        // 30 steps of 12 degrees each cover 0 to 348 degrees, and a 31st vertex
                        // repeats the first point, so the ring is closed as KML requires.
                        for (int i=0 ; i <= 30 ; i++){
                            f = deg2rad((i % 30) * 12.0);
                            // Great-circle destination point reached by travelling angle_of_radius
                            // from the centre along bearing f. At f = 0 the cosine term is 1, so
                            // latres is simply latcenter + angle_of_radius, the northernmost
                            // vertex.
                            latres = Math.Asin(Math.Sin(latcenter) * Math.Cos(angle_of_radius) + Math.Cos(latcenter) * Math.Sin(angle_of_radius) * Math.Cos(f));
                            // Longitude offset of the vertex. At f = 0, sin(f) is 0 and so is the
                            // offset; at f = 90° the offset is positive, which puts the vertex
                            // east of the centre.
                            lonres = Math.Atan2(Math.Sin(f) * Math.Sin(angle_of_radius) * Math.Cos(latcenter),Math.Cos(angle_of_radius)-Math.Sin(latcenter) * Math.Sin(latres));
                            // Shifts by π, wraps by 2π and shifts back. For example, a centre at
                            // 170° plus a 15° offset gives 185° + 180° = 365°, 365 % 360 = 5°, and
                            // 5° - 180° = -175°.
                            lonres = ((loncenter + lonres + Math.PI) % (2 * Math.PI)) - Math.PI;

                            // Coordinates go out as lon,lat,altitude, the order KML expects. Each
                            // vertex sits 1000 m above ground, and extrude drops the wall to the
                            // ground to form the cylinder.
                            // Numbers are written in the invariant format, so a locale with a
                            // comma decimal separator does not corrupt the coordinate list.
                            scratch = rad2deg(lonres).ToString(CultureInfo.InvariantCulture) + "," + rad2deg(latres).ToString(CultureInfo.InvariantCulture) + ",1000\r\n";
                            // KML separates tuples by whitespace, so removing spaces keeps a tuple
                            // from being split, and the trailing CRLF puts one vertex on each
                            // line.
                            writer.WriteString(scratch.Replace(" ",string.Empty));
                        }
                        // These three calls close coordinates, LinearRing and outerBoundaryIs, and
                        // the fourth closes Polygon, which leaves MultiGeometry open for the
                        // Point.
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndElement();

                        writer.WriteEndElement();

                        // Second geometry of the same Placemark: the turnpoint centre at ground
                        // level, written from the original degree values rather than converted
                        // back from radians.
                        writer.WriteStartElement("Point");
                        
                        writer.WriteElementString("extrude","1");
                        writer.WriteElementString("altitudeMode","relativeToGround");

                        scratch = wpt.lon.ToString(CultureInfo.InvariantCulture) + "," + wpt.lat.ToString(CultureInfo.InvariantCulture) + ",0";
                        writer.WriteElementString("coordinates", scratch.Replace(" ", string.Empty));
                        writer.WriteEndElement(); //End point
                        writer.WriteEndElement(); //End multigeometry
                        writer.WriteEndElement(); //End placemark
                    }

                    //For each task we provide a course drawn as a KML placemark with a linestring
                    //geometry...

                    writer.WriteStartElement("Placemark");
                    writer.WriteElementString("name", "route");
                    writer.WriteElementString("description", "course line");
                    writer.WriteElementString("visibility", (first == true) ? "1" : "0");

                    // Opening the LineString waits until a waypoint is met, so a written
                    // coordinates element always holds at least one tuple.
                    bool firstpoint = true;
                    foreach (taskWaypoint wpt in task.waypoints)
                    {
                        if (firstpoint == true)
                        {
                            writer.WriteStartElement("LineString");
                            writer.WriteElementString("tessellate", "1");
                            writer.WriteElementString("altitudeMode", "relativeToGround");
                            writer.WriteStartElement("coordinates");
                            writer.WriteString("\r\n");

                            firstpoint = false;

                        }

                        // Route vertices sit 1000 m above ground, the same height as the ring
                        // vertices, so the line joins the turnpoint centres at cylinder height.
                        scratch = wpt.lon.ToString(CultureInfo.InvariantCulture) + "," + wpt.lat.ToString(CultureInfo.InvariantCulture) + ",1000\r\n";
                        writer.WriteString(scratch.Replace(" ", string.Empty));
                    }

                    // The LineString is closed only where it was opened above, so a task with no
                    // waypoints keeps a route Placemark without one.
                    if (firstpoint == false)
                    {
                        writer.WriteEndElement(); //End coordinates
                        writer.WriteEndElement(); //End LineString
                    }
                    writer.WriteEndElement(); //End Placemark

                    writer.WriteEndElement(); //End Folder
                    first = false;
                }

                writer.WriteEndElement(); //End folder
                writer.WriteEndElement(); //End kml
                writer.WriteEndDocument();
            }
        }
    }
}
