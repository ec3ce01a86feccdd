/*
 * Checks that the add-in manifest and the compiled add-in assembly agree. Every class a manifest
 * element names must exist under the manifest's namespace, ids must be unique, and every refID
 * must point at a declared id. Every id in the nested ThisAddIn+IDs class must be declared, and
 * exactly one type may carry a startup-object attribute. AddInFolder locates the folder holding
 * both files, and the single test reads the manifest and reflects over the assembly from there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace ImageConnect.Tests
{
    // Config.esriAddinX against the add-in assembly, loaded by path from the add-in's build output
    // (or from this test's output folder, where a project reference copies both).
    public class AddInConfigTests
    {
        static readonly XNamespace Ns = "http://schemas.esri.com/Desktop/AddIns";

        /// <summary>
        /// Uses the running test's folder when both the DLL and the manifest are in it. Otherwise
        /// it climbs parent folders until one contains a WeltaTo.ImageConnect folder, and returns
        /// that project's bin/Debug/net48 output.
        /// </summary>
        static string AddInFolder()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            if (File.Exists(Path.Combine(dir.FullName, "WeltaTo.ImageConnect.dll")) && File.Exists(Path.Combine(dir.FullName, "Config.esriAddinX")))
                return dir.FullName;
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "WeltaTo.ImageConnect")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "WeltaTo.ImageConnect", "bin", "Debug", "net48");
        }

        [Fact]
        public void EveryDeclaredClassAndIdExistsAndEveryIdIsDeclared()
        {
            string folder = AddInFolder();
            var config = XDocument.Load(Path.Combine(folder, "Config.esriAddinX"));
            var addIn = config.Root.Element(Ns + "AddIn");
            // The DLL's file name comes from the AddIn element's library attribute, so the
            // manifest decides which assembly is checked.
            var assembly = Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Attribute("library")));
            string ns = (string)addIn.Attribute("namespace");

            // Under Mono the WPF views cannot load, so GetTypes lists only the types that can; the declared classes
            // (buttons, AddinImpl classes, the extension) have no WPF base class and are among them.
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var typeNames = new HashSet<string>(types.Select(t => t.FullName));

            // Any descendant with an id counts as declared, whatever its element name; only those
            // that also have a class attribute are matched against the assembly.
            var declared = addIn.Descendants().Where(e => e.Attribute("id") != null).ToList();
            Assert.NotEmpty(declared);
            foreach (var element in declared.Where(e => e.Attribute("class") != null))
            {
                string cls = (string)element.Attribute("class");
                Assert.True(typeNames.Contains(ns + "." + cls), "class not in assembly: " + cls);
            }

            var ids = new HashSet<string>(declared.Select(e => (string)e.Attribute("id")));
            // A repeated id collapses in the set, so equal counts mean no id is declared twice.
            Assert.Equal(declared.Count, ids.Count);
            foreach (var refId in addIn.Descendants().Select(e => (string)e.Attribute("refID")).Where(r => r != null))
                Assert.True(ids.Contains(refId), "refID not declared: " + refId);

            // '+' is reflection's separator for a nested type; passing true makes GetType throw
            // instead of returning null when the type is absent.
            var idsClass = assembly.GetType("WeltaTo.ImageConnect.ThisAddIn+IDs", true);
            var idProperties = idsClass.GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.NotEmpty(idProperties);
            foreach (var p in idProperties)
            {
                string id = (string)p.GetValue(null);
                Assert.True(ids.Contains(id), "ThisAddIn.IDs." + p.Name + " not declared: " + id);
            }

            // Matches the attribute by its type name alone; Single fails on zero matches as well
            // as on more than one.
            Assert.Single(types, t => t.GetCustomAttributes(false).Any(a => a.GetType().Name == "StartupObjectAttribute"));
        }
    }
}
