/*
 * The program asks the user for an NX part file, opens it and walks its assembly tree three times
 * from the root component. The first pass counts how often each part occurs, the second gathers
 * component attributes, and the third records each parent-child link with its 4x4 transform and
 * that count. All passes share static lists and dictionaries, so the order in Main matters:
 * quantities must exist before the transform pass reads them. The property pass also builds the
 * column list used by both the listing output and the first file. Results go to two pipe-separated
 * text files next to the chosen part, and then every part is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NXOpen;
using NXOpen.UF;

public class Program
{
    // class members
    private static Session theSession;
    private static UI theUI;
    private static UFSession theUfSession;
    public static Program theProgram;
    public static bool isDisposeCalled;
    private static bool isDebug = false;
    static int indx = 0;
    public static List<string> propertiesInfo = new List<string>();

    // Globals for x-ref and transform reporting
    public static List<string> parentChildWithTransform = new List<string>();
    /// <summary>
    /// Column headers in order of first appearance: Main adds "File Name" first, then attribute
    /// titles are appended as they are met, skipping titles already present.
    /// </summary>
    public static List<string> propertiesList = new List<string>();
    /// <summary>
    /// Keyed by the part's full path, or by the display name when no prototype is loaded. It counts
    /// every occurrence at every level, so a part used twice in each of three copies of a
    /// subassembly counts 6.
    /// </summary>
    public static Dictionary<string, int> partQuantities = new Dictionary<string, int>();
    /// <summary>
    /// Keyed by component display name, so a later component with the same display name replaces
    /// the earlier one's attributes.
    /// </summary>
    public static Dictionary<string, Dictionary<string, string>> partToProperties =new Dictionary<string, Dictionary<string, string>>();


    /// <summary>
    /// Caches the session handles in the static fields that every other method uses, so Main
    /// creates this object before calling anything else; an NXException here is swallowed and
    /// leaves the handles unset.
    /// </summary>
    public Program()
    {
        try
        {
            theSession = Session.GetSession();
            theUI = UI.GetUI();
            theUfSession = UFSession.GetUFSession();
            isDisposeCalled = false;
        }
        catch (NXOpen.NXException ex)
        {
        }
    }

    /// <summary>
    /// Shows a modal dialog limited to .prt files and returns the chosen path; if nothing is
    /// chosen, Main's File.Exists check fails and it reports that a part must be opened.
    /// </summary>
    public static string SelectPartFile(string prompt)
    {
        theUfSession.Ui.SetPrompt(prompt);
        System.Windows.Forms.OpenFileDialog fileOpenDialog = new System.Windows.Forms.OpenFileDialog();
        fileOpenDialog.Title = "Choose NX Part file";
        fileOpenDialog.AddExtension = true;
        fileOpenDialog.DefaultExt = "prt";
        fileOpenDialog.Filter = "NX Part file (*.prt)|*.prt";
        fileOpenDialog.FilterIndex = 1;
        fileOpenDialog.ShowDialog();

        string fileName = fileOpenDialog.FileName;

        fileOpenDialog.Dispose();

        return fileName;
    }

    /// <summary>
    /// Returns 1 only when an NXException reaches the outer catch; early exits for a missing part
    /// or a non-assembly return 0.
    /// </summary>
    public static int Main(string[] args)
    {
        int retValue = 0;
        try
        {
            theProgram = new Program();

            NXOpen.Part ownerPart = null;
            string topNodeFileName = SelectPartFile("Select a Topnode");
            // Open here TopNode Part File
            if (System.IO.File.Exists(topNodeFileName))
            {
                PartLoadStatus partLoadStatus;
                ownerPart = theSession.Parts.Open(topNodeFileName, out partLoadStatus);
            }
            if (ownerPart == null)
            {
                UI.GetUI().NXMessageBox.Show("No Part", NXMessageBox.DialogType.Information, "A Part must be Opened.");
                return 0;
            }
            theSession.EnableRedo(false);
            // The root occurrence is the starting point for all three tree walks; the null check
            // below turns a part without one into a message and an early exit.
            NXOpen.Assemblies.Component rootComponent = (NXOpen.Assemblies.Component)NXOpen.Utilities.NXObjectManager.Get(theUfSession.Assem.AskRootPartOcc(ownerPart.Tag));
            if (rootComponent == null)
            {
                UI.GetUI().NXMessageBox.Show("Assembly", NXMessageBox.DialogType.Information, "The Current WorkPart must be an Assembly.");
                return 0;
            }
            // Counting number of each included subassembly in all levels
            CollectPartQuantities(rootComponent);

            //Get all properties of all components from all levels
            propertiesList.Add("File Name");
            ReportPropCompToWholeAsm(rootComponent);
            Echo("\n\npropertiesList:" + propertiesList.Count + "\n");
            Echo(string.Join("|",propertiesList));
            // Builds one row per component with one cell per column of propertiesList, leaving a
            // cell empty when that component lacks the attribute. For example, with columns File
            // Name|Mass|Material, a component with only Material "steel" gives "name||steel", with
            // no separator after the last column.
            foreach (var kvp in partToProperties)
            {
                string outputLine = "";
                int index = 0;
                foreach (var item in propertiesList)
                { 
                    if(kvp.Value.ContainsKey(item))
                        outputLine += kvp.Value[item];
                    if (index < propertiesList.Count-1)
                        outputLine += "|";
                    index++;
                }
                Echo(outputLine + "\n");
            }

            // Getting Transformation Matrix for each part
            ReportParentChildWithTransform(rootComponent);

            // Writing Collected Data to file
            WriteResultsToFile(topNodeFileName);


            PartCloseResponses partCloseResponses = null;

            theSession.Parts.CloseAll(BasePart.CloseModified.UseResponses, partCloseResponses);

            theProgram.Dispose();
        }
        catch (NXOpen.NXException ex)
        {
            retValue = 1;
            theSession.ListingWindow.WriteFullline("Unable to export the assembly. Error : " + ex.Message);
        }
        return retValue;
    }


    
    
    //************************************************************
    public static void CollectPartQuantities(NXOpen.Assemblies.Component rootComponent)
    {
        // Only descendants are counted; the root itself gets no entry. Because the catch wraps the
        // whole loop, an NXException skips the remaining children of this component, while the
        // callers higher up carry on with their own siblings.
        if (rootComponent == null) return;

        try
        {
            foreach (NXOpen.Assemblies.Component childComponent in rootComponent.GetChildren())
            {
                if (childComponent == null) continue;

                // A component whose part is not loaded has no prototype; it is counted by its name.
                string partName = childComponent.Prototype != null ? ((NXOpen.Part)childComponent.Prototype).FullPath : childComponent.DisplayName;
                if (partQuantities.ContainsKey(partName))
                {
                    partQuantities[partName]++;
                }
                else
                {
                    partQuantities.Add(partName, 1);
                }

                CollectPartQuantities(childComponent);
            }
        }
        catch (NXOpen.NXException ex)
        {
            theSession.ListingWindow.WriteFullline("Unable to collect part quantities. Error: " + ex.Message);
        }
    }

    //defined a function to print all the properties of all the assembly from the top level to the lowest level
    public static int ReportPropCompToWholeAsm(NXOpen.Assemblies.Component rootComponent)
    {
        // Unlike the quantity pass, this includes the root component itself. It returns 1 for a
        // null root or an NXException, but the return values of the recursive calls are ignored.
        if (rootComponent == null) return 1;
        int retValue = 0;
        try
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            Echo("____________________________________: " + rootComponent.DisplayName);
            properties["File Name"] = rootComponent.DisplayName;
            foreach (var info in rootComponent.GetUserAttributes())
            {
                string category = info.Category;
                Echo("Category: "+category + "-" + string.IsNullOrEmpty(category).ToString());
                // Keeps only attributes with no category or with one of the two named categories;
                // every other category is skipped and adds no column.
                if (category == null || string.IsNullOrEmpty(category) || category.Equals("Design Tracking Properties") || category.Equals("User Defined Properties"))
                {
                    if(!propertiesList.Contains(info.Title))
                        propertiesList.Add(info.Title);
                    properties[info.Title] = info.StringValue;
                    Echo("Title: " + info.Title + ", value:" + properties[info.Title]);
                }
            }            

            // Store in global dictionary
            partToProperties[rootComponent.DisplayName] = properties;

            // Recursively process children
            foreach (NXOpen.Assemblies.Component childComponent in rootComponent.GetChildren())
            {
                if (childComponent != null)
                {
                    ReportPropCompToWholeAsm(childComponent);
                }
            }
        }
        catch (NXOpen.NXException ex)
        {
            retValue = 1;
            theSession.ListingWindow.WriteFullline("Unable to Report Component Properties in Assembly. Error : " + ex.Message);
        }
        return retValue;
    }
    //defined a function to print all the info. of all the assembly from the top level to the lowest level
    public static int ReportParentChildWithTransform(NXOpen.Assemblies.Component rootComponent)
    {
        // Writes one line per child and then recurses, so lines appear depth-first. The quantity
        // uses the same key as CollectPartQuantities, so it is the part's total count across the
        // whole assembly, not its count under this parent. It falls back to 1 when no entry
        // exists.
        if (rootComponent == null) return (1);

        try
        {
            foreach (NXOpen.Assemblies.Component ChildComponent in rootComponent.GetChildren())
            {
                if (ChildComponent != null)
                {
                    // Gather File Name
                    string fileName = ChildComponent.Prototype != null ? ((NXOpen.Part)ChildComponent.Prototype).FullPath : ChildComponent.DisplayName;

                    // Retriew Transformation Matrix
                    string transformation = GetCompTransform(ChildComponent);

                    // Retrieve quantity                     
                    int quantity = partQuantities.ContainsKey(fileName) ? partQuantities[fileName] : 1;

                    // Create the line for reporting
                    string line = rootComponent.DisplayName + "|" + ChildComponent.DisplayName + "|" + transformation + "|" + quantity.ToString();

                    // Store the line in the globale list
                    parentChildWithTransform.Add(line);

                    // Recursive call
                    ReportParentChildWithTransform(ChildComponent);
                }
            }                        
        }
        catch (NXOpen.NXException ex)
        {
            theSession.ListingWindow.WriteFullline("Unable to report parent-child with transform. Error: " + ex.Message);
        }

        // Errors are only logged, so any non-null root returns 0.
        return 0;
    }


    /// <summary>
    /// Returns the component's 4x4 transform as 16 space-separated numbers, or an empty string for
    /// a null component or a failed query. Each number is formatted with the current culture.
    /// </summary>
    public static string GetCompTransform(NXOpen.Assemblies.Component component)
    {
        if (component == null) return "";

        string partName = String.Empty;
        string referenceSet = String.Empty;
        string instanceName = String.Empty;
        double[] origin = new double[3];
        double[] csysMatrix = new double[9];
        double[,] transform = new double[4, 4];

        try
        {
            theUfSession.Assem.AskComponentData(component.Tag, out partName, out referenceSet, out instanceName,
                origin, csysMatrix, transform);
            // Convert the transform matrix to a string
            List<string> matrixValues = new List<string>();
            // Row-major flattening: transform[0,0] through transform[0,3] come first, then row 1,
            // and so on.
            for (int i = 0; i < transform.GetLength(0); i++) {
                for (int j = 0; j < transform.GetLength(1); j++) {
                    matrixValues.Add(transform[i, j].ToString());
                }
            }
            return string.Join(" ", matrixValues);
        }
        catch (NXOpen.NXException ex)
        {
            theSession.ListingWindow.WriteFullline("Unable to Query Loaded Component. Error : " + ex.Message);
        }

        return "";
    }


    /// <summary>
    /// Rebuilds the same rows that Main echoes and writes the two sections as separate files. The
    /// extension is stripped from the part path, so top.prt yields top_Section1.txt and
    /// top_Section2.txt beside it. WriteAllText replaces any existing file of the same name.
    /// </summary>
    public static void WriteResultsToFile(string fileName)
    {
        StringBuilder section1Sb = new StringBuilder();
        StringBuilder section2Sb = new StringBuilder();
        // Section 1: Write Properties and Values
        // Write Header
        section1Sb.AppendLine(string.Join("|", propertiesList));
        Echo("\n\npropertiesList:" + propertiesList.Count + "\n");
        Echo(string.Join("|", propertiesList));

        // Write Data Rows
        foreach (var kvp in partToProperties)
        {
            string outputLine = "";
            int index = 0;
            foreach (var item in propertiesList)
            {
                if (kvp.Value.ContainsKey(item))
                    outputLine += kvp.Value[item];
                if (index < propertiesList.Count - 1)
                    outputLine += "|";
                index++;
            }
            Echo(outputLine + "\n");

            section1Sb.AppendLine(outputLine);
        }
       

        // -------------------------------
        // Section 2: Write Parent-Child-Transform-Quantity
        // -------------------------------
        // Write Header
        section2Sb.AppendLine("Parent Name|Child Name|Transformation Matrix|Quantity");

        // Write Data Rows
        foreach (var line in parentChildWithTransform)
        {
            section2Sb.AppendLine(line);
        }


        string baseName = Path.ChangeExtension(fileName, null);
        System.IO.File.WriteAllText(baseName + "_Section1.txt", section1Sb.ToString());
        System.IO.File.WriteAllText(baseName + "_Section2.txt", section2Sb.ToString());

    }

    //------------------------------------------------------------------------------
    //Utilities
    //------------------------------------------------------------------------------
    public static void Echo(string output)
    {
        // Opens the listing window on first use, so callers never need to open it themselves.
        ListingWindow listingWindow = theSession.ListingWindow;
        if (!listingWindow.IsOpen)
            listingWindow.Open();
        listingWindow.WriteLine(output);

    }

    //------------------------------------------------------------------------------
    // Following method disposes all the class members
    //------------------------------------------------------------------------------
    public void Dispose()
    {
        try
        {
            isDisposeCalled = true;
        }
        catch (NXOpen.NXException ex)
        {
        }
    }

    /// <summary>
    /// NX looks up this static method by name when the library is loaded; the arg value is not
    /// read.
    /// </summary>
    public static int GetUnloadOption(string arg)
    {
        //Unloads the image explicitly, via an unload dialog
        return (System.Convert.ToInt32(Session.LibraryUnloadOption.Explicitly));
    }
}
