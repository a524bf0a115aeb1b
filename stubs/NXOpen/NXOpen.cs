// A stand-in for the CAD host's NXOpen API, with only the members Program.cs calls. It reads
// plain-text part files (see README.md) and writes what the host would show to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NXOpen.Assemblies;

namespace NXOpen
{
    public enum Tag : uint
    {
        Null = 0
    }

    public class NXException : Exception
    {
        public NXException(string message) : base(message)
        {
        }
    }

    public class NXObject
    {
        private static uint lastTag = 0;
        internal static Dictionary<Tag, NXObject> objects = new Dictionary<Tag, NXObject>();

        public Tag Tag { get; private set; }

        protected NXObject()
        {
            Tag = (Tag)(++lastTag);
            objects[Tag] = this;
        }

        public struct AttributeInformation
        {
            public string Category;
            public string Title;
            public string StringValue;
        }
    }

    public class BasePart : NXObject
    {
        public enum CloseModified
        {
            UseResponses
        }
    }

    public class Part : BasePart
    {
        public string FullPath { get; private set; }
        internal List<NXObject.AttributeInformation> attributes = new List<NXObject.AttributeInformation>();
        internal List<ComponentLine> componentLines = new List<ComponentLine>();
        internal Component root;

        // Reads the file, then every child part it names, each file once. A child whose file is
        // missing is left unloaded, as the host does: its component has no prototype.
        internal Part(string fullPath, Dictionary<string, Part> loaded)
        {
            FullPath = fullPath;
            loaded[fullPath] = this;
            if (!File.Exists(fullPath))
                throw new NXException("Part file not found: " + fullPath);
            foreach (string line in File.ReadAllLines(fullPath))
            {
                if (line.Trim().Length == 0)
                    continue;
                string[] fields = line.Split(new[] { '|' }, 4);
                if (fields.Length == 4 && fields[0] == "attribute")
                {
                    attributes.Add(new NXObject.AttributeInformation { Category = fields[1], Title = fields[2], StringValue = fields[3] });
                    continue;
                }
                double[] origin = fields.Length == 4 && fields[0] == "component" ? ReadNumbers(fields[2], 3) : null;
                double[] orientation = origin != null ? ReadNumbers(fields[3], 9) : null;
                if (orientation == null)
                    throw new NXException("Unreadable line in " + fullPath + ": " + line);
                string childPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(fullPath), fields[1]));
                Part child;
                if (!loaded.TryGetValue(childPath, out child) && File.Exists(childPath))
                    child = new Part(childPath, loaded);
                componentLines.Add(new ComponentLine { name = Path.GetFileNameWithoutExtension(childPath), part = child, origin = origin, orientation = orientation });
            }
        }

        private static double[] ReadNumbers(string text, int count)
        {
            string[] words = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            double[] numbers = new double[count];
            if (words.Length != count)
                return null;
            for (int i = 0; i < count; i++)
            {
                if (!double.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
                    return null;
            }
            return numbers;
        }
    }

    internal class ComponentLine
    {
        internal string name;
        internal Part part;
        internal double[] origin;
        internal double[] orientation;
    }

    public class PartLoadStatus
    {
    }

    public class PartCloseResponses
    {
    }

    public class PartCollection
    {
        private Dictionary<string, Part> loaded = new Dictionary<string, Part>();

        public Part Open(string filename, out PartLoadStatus loadStatus)
        {
            loadStatus = new PartLoadStatus();
            string fullPath = Path.GetFullPath(filename);
            Part part;
            if (!loaded.TryGetValue(fullPath, out part))
                part = new Part(fullPath, loaded);
            if (part.root == null && part.componentLines.Count > 0)
                part.root = new Component(Path.GetFileNameWithoutExtension(fullPath), part, new double[3], new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });
            return part;
        }

        public void CloseAll(BasePart.CloseModified closeModified, PartCloseResponses responses)
        {
            // Only empties the stub's lookup tables and ignores both arguments, where the host
            // closes the open parts using the given responses.
            loaded.Clear();
            NXObject.objects.Clear();
        }
    }

    public class ListingWindow
    {
        public bool IsOpen { get; private set; }

        public void Open()
        {
            IsOpen = true;
        }

        public void WriteLine(string line)
        {
            Console.WriteLine(line);
        }

        public void WriteFullline(string line)
        {
            Console.WriteLine(line);
        }
    }

    public class Session
    {
        private static Session theSession = new Session();

        public enum LibraryUnloadOption
        {
            Explicitly = 1
        }

        public PartCollection Parts { get; } = new PartCollection();
        public ListingWindow ListingWindow { get; } = new ListingWindow();

        public static Session GetSession()
        {
            return theSession;
        }

        public void EnableRedo(bool enable)
        {
        }
    }

    public class NXMessageBox
    {
        public enum DialogType
        {
            Information
        }

        /// <summary>
        /// Prints title and message to standard output and returns at once, where the host shows a
        /// dialog box.
        /// </summary>
        public void Show(string title, DialogType type, string message)
        {
            Console.WriteLine(title + ": " + message);
        }
    }

    public class UI
    {
        private static UI theUI = new UI();

        public NXMessageBox NXMessageBox { get; } = new NXMessageBox();

        public static UI GetUI()
        {
            return theUI;
        }
    }
}

namespace NXOpen.Assemblies
{
    public class Component : NXObject
    {
        private string name;
        private Part part;
        private Component[] children;
        internal double[] origin;
        internal double[] orientation;

        // One component per component line at every level, so a subassembly used twice has its
        // children twice.
        internal Component(string name, Part part, double[] origin, double[] orientation)
        {
            this.name = name;
            this.part = part;
            this.origin = origin;
            this.orientation = orientation;
            children = part == null ? new Component[0]
                : part.componentLines.Select(line => new Component(line.name, line.part, line.origin, line.orientation)).ToArray();
        }

        public string DisplayName
        {
            get { return name; }
        }

        public BasePart Prototype
        {
            get { return part; }
        }

        public Component[] GetChildren()
        {
            return children;
        }

        public NXObject.AttributeInformation[] GetUserAttributes()
        {
            return part == null ? new NXObject.AttributeInformation[0] : part.attributes.ToArray();
        }
    }
}

namespace NXOpen.Utilities
{
    public static class NXObjectManager
    {
        public static NXObject Get(Tag tag)
        {
            NXObject found;
            return NXObject.objects.TryGetValue(tag, out found) ? found : null;
        }
    }
}

namespace NXOpen.UF
{
    public class UFUi
    {
        /// <summary>
        /// Prints the message as an output line, where the host shows it in the cue line.
        /// </summary>
        public void SetPrompt(string message)
        {
            Console.WriteLine(message);
        }
    }

    public class UFAssem
    {
        private static T Find<T>(Tag tag) where T : NXObject
        {
            T found = NXOpen.Utilities.NXObjectManager.Get(tag) as T;
            if (found == null)
                throw new NXException("Unknown tag: " + (uint)tag);
            return found;
        }

        public Tag AskRootPartOcc(Tag part)
        {
            Component root = Find<Part>(part).root;
            return root == null ? Tag.Null : root.Tag;
        }

        public void AskComponentData(Tag component, out string partName, out string refsetName, out string instanceName,
            double[] origin, double[] csysMatrix, double[,] transform)
        {
            Component found = Find<Component>(component);
            // Both names are the component's display name here and the reference set is always
            // empty, unlike the host, which gives the component part's full file name and its
            // reference set name.
            partName = instanceName = found.DisplayName;
            refsetName = "";
            Array.Copy(found.origin, origin, 3);
            Array.Copy(found.orientation, csysMatrix, 9);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    transform[i, j] = found.orientation[3 * i + j];
                transform[i, 3] = found.origin[i];
                transform[3, i] = 0;
            }
            transform[3, 3] = 1;
        }
    }

    public class UFSession
    {
        private static UFSession theUfSession = new UFSession();

        public UFUi Ui { get; } = new UFUi();
        public UFAssem Assem { get; } = new UFAssem();

        public static UFSession GetUFSession()
        {
            return theUfSession;
        }
    }
}
