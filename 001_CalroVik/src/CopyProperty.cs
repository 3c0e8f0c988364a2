/*
 * Runs a Revit external command that copies the estimate property of one chosen element onto other
 * elements judged alike. Execute reads the saved toggle states and builds a form whose tree lists
 * the source's parameters by group. It shows that form modally, then gathers candidates by
 * category, family, type, part source or stacked-wall members, and keeps those that pass the
 * checked parameters and ranges. After a Yes it writes the property, optionally onto rebar and
 * fabric too, saves the toggles, zeroes a cost parameter and raises two static events. The form
 * handlers fill instance fields that Execute reads once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;


namespace SOLMEREN
{
    /// <summary>
    /// Manual transaction mode means every model change here happens inside Transaction objects the
    /// command starts itself: the reinforcement copy, the toggle storage and the cost reset each
    /// open their own.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    [System.Windows.Localizability(System.Windows.LocalizationCategory.None, Readability = System.Windows.Readability.Unreadable)]
    public class CopyProperty : Autodesk.Revit.UI.IExternalCommand
    {
        /// <summary>
        /// Execute fills slots 0–7 with checkBox1..checkBox8, so the saved string of '0'/'1'
        /// characters maps to the toggles by position, both when it is read at the start and when
        /// it is written back after a confirmed run.
        /// </summary>
        private CheckBox[] listCheckBox = new CheckBox[9];
        /// <summary>
        /// Методы для установки номера сметной позиции
        /// </summary>
        public delegate void MethodContainer(List<Autodesk.Revit.DB.ElementId> list, string valueSOLMEREN, Autodesk.Revit.DB.Document doc);
        /// <summary>
        /// Метод для установки стоимости
        /// </summary>
        public delegate void MethodContainerCost(List<Autodesk.Revit.DB.ElementId> list, Autodesk.Revit.DB.Document doc);
        /// <summary>
        /// Событий для дублирования сметной позиции из главной формы менеджера
        /// </summary>
        public static event MethodContainer onCount;
        /// <summary>
        /// Both events are raised only at the end of a confirmed run and only when
        /// NavigatorForm.formCreate is true; onCount receives the processed ids with the source's
        /// property text, onCountCost the same ids.
        /// </summary>
        public static event MethodContainerCost onCountCost;

        /// <summary>
        /// The form and its controls are fields because the click, check and text handlers run
        /// while the modal dialog is open and must reach the same instances that Execute reads
        /// afterwards.
        /// </summary>
        Form form1 = new Form();
        Autodesk.Revit.UI.TaskDialog tdd = new Autodesk.Revit.UI.TaskDialog("Диалог");
        /// <summary>
        /// Filled by Obxod_dereva when Да is pressed. Each entry holds a checked parameter's
        /// position in the sorted parameter list and, if one was typed, its parsed range. The list
        /// is handed to Class1.CheckExistParametersForDuplicate for every candidate.
        /// </summary>
        List<IndexText> ListCheckTree = new List<IndexText>();

        Button button1 = new Button(), button2 = new Button(), button3 = new Button(), button4 = new Button();
        TreeView tree = new TreeView();
        CheckBox checkBox1 = new CheckBox(), checkBox2 = new CheckBox(), checkBox3 = new CheckBox(), checkBox4 = new CheckBox(),
            checkBox5 = new CheckBox(), checkBox6 = new CheckBox(), checkBox7 = new CheckBox(), checkBox8 = new CheckBox();
        Panel panel1 = new Panel(), panel2 = new Panel(), panel3 = new Panel();
        TextBox textBox3 = new TextBox(), textBox4 = new TextBox();
        Label labelRange = new Label();
        GroupBox groupBox = new GroupBox();
        /// <summary>
        /// Holds every parameter of the source element; a parameter's position in this list becomes
        /// FullParameterElement.IndexArray.
        /// </summary>
        List<Autodesk.Revit.DB.Parameter> ArrayParameterList = new List<Autodesk.Revit.DB.Parameter>();
        List<Autodesk.Revit.DB.Element> ElemTip = new List<Autodesk.Revit.DB.Element>();
        List<Autodesk.Revit.DB.Element> ElemTipId = new List<Autodesk.Revit.DB.Element>();
        List<Autodesk.Revit.DB.Element> ElCheck = new List<Autodesk.Revit.DB.Element>();
        /// <summary>
        /// The leaf whose range is being edited; tree_AfterSelect or Tree_AfterCheck set it, and
        /// both text box handlers rewrite its Text from the two bound boxes.
        /// </summary>
        TreeNode nodeSelected;
        /// <summary>
        /// Total shown as "из N" in the messages and used as the progress base; the candidate
        /// branches set it, most of them counting the source element as well.
        /// </summary>
        int AllElemCount;
        /// <summary>
        /// First the number of elements to filter, later the number that passed; it serves as the
        /// progress base and as the count in the confirmation text.
        /// </summary>
        int EC;
        /// <summary>
        /// Only Button1_Click sets these flags. If the form is closed any other way, Flag_Confirmed
        /// stays false and Execute returns Succeeded without changes once candidates have been
        /// gathered.
        /// </summary>
        bool Flag_IncludeHidden;
        bool Flag_Confirmed;
        /// <summary>
        /// The source element; Obxod_dereva also reads it to give rooms their own rule.
        /// </summary>
        Autodesk.Revit.DB.Element elem;

        /// <summary>
        /// Returns Cancelled for a cancelled pick, any exception, a source without the property or
        /// an empty result. It returns Succeeded otherwise, including when the form is dismissed or
        /// the final prompt is answered No.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            try
            {
                Autodesk.Revit.UI.UIApplication uiapp = commandData.Application;
                Autodesk.Revit.UI.UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Autodesk.Revit.DB.Document doc = uidoc.Document;
                Autodesk.Revit.UI.Selection.Selection selFilter = uiapp.ActiveUIDocument.Selection;
                Autodesk.Revit.DB.Reference ele = null;
                // The parameter with this GUID on the source element provides the definition whose
                // vary-between-groups setting is switched while reinforcement inside model groups
                // is written.
                Guid guidSOLMEREN = new Guid("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
                Autodesk.Revit.DB.ElementId currentView = doc.ActiveView.Id;
                Autodesk.Revit.DB.FilteredElementCollector FECollector2 = null;
                Autodesk.Revit.DB.FilteredElementCollector FECollector1 = null;
                List<Autodesk.Revit.DB.Element> elementsDuble = new List<Autodesk.Revit.DB.Element>();
                List<Autodesk.Revit.DB.ElementId> GroupIdsMain = new List<Autodesk.Revit.DB.ElementId>();
                List<RebarJSON> lstRebarSole = new List<RebarJSON>();
                List<Autodesk.Revit.DB.ElementId> lstFbrSole = new List<Autodesk.Revit.DB.ElementId>();
                List<RebarHost> lstRost = new List<RebarHost>();
                List<RebarSystemHost> lstSys = new List<RebarSystemHost>();
                List<FabricSheetHost> lstFbr = new List<FabricSheetHost>();
                StorageForCopeCheckBox store = new StorageForCopeCheckBox(doc);
                Label label2 = new Label();
                TreeNode treenodeR = new TreeNode();
                TreeNode treenodeS = new TreeNode();
                TreeNode curentNode = new TreeNode();
                bool flag = false;
                // Fixing the mapping here makes index i of the stored string always refer to
                // checkBox(i+1).
                listCheckBox[0] = this.checkBox1;
                listCheckBox[1] = this.checkBox2;
                listCheckBox[2] = this.checkBox3;
                listCheckBox[3] = this.checkBox4;
                listCheckBox[4] = this.checkBox5;
                listCheckBox[5] = this.checkBox6;
                listCheckBox[6] = this.checkBox7;
                listCheckBox[7] = this.checkBox8;

                // чтение состояния флажков
                string textReadStore = store.Read();

                // Each of the first eight characters checks its toggle when it is '1'; any other
                // character leaves the toggle unchecked. A stored string shorter than eight
                // characters throws here, and the outer catch returns Cancelled. Example:
                // "10000001" checks checkBox1 (hidden elements) and checkBox8 (estimate
                // structure).
                if (!(string.IsNullOrEmpty(textReadStore)))
                {                
                    for (int i = 0; i < 8; i++)
                    {
                        if (textReadStore[i] == '1')
                        {
                            this.listCheckBox[i].CheckState = System.Windows.Forms.CheckState.Checked;
                        }
                    }
                }
                
                
                // Выбор дублируемого элемента
                var selection = uidoc.Selection;
                var sel = selection.GetElementIds();
                // With exactly one element preselected, that element becomes the source. With none
                // or several, the user is told so and must pick one. Cancelling the pick throws
                // OperationCanceledException, which the first catch turns into Cancelled.
                if (sel.Count == 1)
                {
                    var id1 = sel.First();
                    elem = doc.GetElement(id1);
                }
                else if (sel.Count == 0)
                {
                    Autodesk.Revit.UI.TaskDialog.Show("SOLMEREN", "Для дублирования сметного свойства необходимо выделить один элемент");
                    ele = selFilter.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, "Выберите элемент."); //Select element
                    elem = doc.GetElement(ele);
                }
                else if (sel.Count > 1)
                {
                    Autodesk.Revit.UI.TaskDialog.Show("SOLMEREN", "Для дублирования сметного свойства необходимо выделить один элемент");
                    ele = selFilter.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, "Выберите элемент."); //Select element
                    elem = doc.GetElement(ele);
                }

                Autodesk.Revit.DB.BuiltInCategory BIC = SetSOLMERENMain.GetBuiltInCategory(elem.Category);
                // The code treats this cast value as the stacked-wall category: elements of it are
                // cast to Wall and read through GetStackedWallMemberIds further down.
                Autodesk.Revit.DB.BuiltInCategory stackedWallCategory = unchecked((Autodesk.Revit.DB.BuiltInCategory)(-2003500));
                Autodesk.Revit.DB.ElementId idType = elem.GetTypeId();
                Autodesk.Revit.DB.ParameterSet selecetedElementParams = elem.Parameters;
                List<FullParameterElement> lstFp = new List<FullParameterElement>();
                // Every parameter of the source is kept, read-only ones included, and the tree is
                // built from all of them.
                foreach (Autodesk.Revit.DB.Parameter pmtr in selecetedElementParams)
                {
                    try
                    {
                        ArrayParameterList.Add(pmtr);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Each wrapper records the parameter, its position in ArrayParameterList, its
                // group and that group's display label from LabelUtils. Inserting at the running
                // count appends, so lstFp starts in ParameterSet order.
                int indexofPar = 0;
                tree.CheckBoxes = true;
                foreach (Autodesk.Revit.DB.Parameter pm in ArrayParameterList)
                {
                    FullParameterElement fp = new FullParameterElement();
                    fp.p = pm;
                    fp.IndexArray = ArrayParameterList.IndexOf(pm);
                    fp.GroupParameter = pm.Definition.ParameterGroup;
                    fp.GroupParameterS = Autodesk.Revit.DB.LabelUtils.GetLabelFor(fp.GroupParameter);
                    lstFp.Insert(indexofPar, fp);
                    indexofPar++;
                }

                // Sorting by the group value makes the parameters of one group contiguous. The
                // tree loop below relies on this and opens a new group node only when the label
                // changes. List.Sort is not stable, so the order inside a group is not fixed.
                lstFp.Sort(delegate (FullParameterElement us1, FullParameterElement us2)
                { return us1.GroupParameter.CompareTo(us2.GroupParameter); });  //сортируем по группам 

                // A leaf's key is its index as text, and its ImageIndex is that same index into
                // the sorted lstFp. Obxod_dereva later reads ImageIndex to say which parameter a
                // check refers to. Tag 1 marks a leaf whose range can be edited; the first leaf
                // gets it by storage type alone.
                curentNode = tree.Nodes.Add(lstFp[0].GroupParameterS);
                tree.HideSelection = false;
                curentNode.Nodes.Add(Convert.ToString(0), lstFp[0].p.Definition.Name, 0).Tag = lstFp[0].p.StorageType == Autodesk.Revit.DB.StorageType.Double || lstFp[0].p.StorageType == Autodesk.Revit.DB.StorageType.Integer ? 1 : 0;
                // Compares each label with the previous one. An equal label adds a leaf under the
                // current group node; a new label first adds a new top-level group node. Example:
                // labels A, A, B give group A with leaves 0 and 1, then group B with leaf 2.
                for (int i1 = 1; i1 < lstFp.Count; i1++)
                {
                    string gR = lstFp[i1].GroupParameterS;
                    if (gR == lstFp[i1 - 1].GroupParameterS)
                    {
                        // Leaves get an int Tag only in groups whose LabelUtils text is exactly
                        // "Зависимости" or "Размеры". The selection and check handlers cast Tag to
                        // int only for these groups; leaves of other groups keep a null Tag.
                        if (gR == "Зависимости" || gR == "Размеры")
                        {
                            Autodesk.Revit.DB.Parameter parametr = lstFp[i1].p;
                            if (parametr.StorageType == Autodesk.Revit.DB.StorageType.Double || parametr.StorageType == Autodesk.Revit.DB.StorageType.Integer)
                            {

                                // A numeric parameter whose value string is Да or Нет is tagged 0
                                // and gets no range box; other numeric ones get 1. The test runs
                                // once here, so the tree handlers never call AsValueString.
                                if (parametr.AsValueString() != "Да" && parametr.AsValueString() != "Нет")
                                {
                                    curentNode.Nodes.Add(Convert.ToString(i1), lstFp[i1].p.Definition.Name, i1).Tag = 1; // ставим заранее тэг, чтоб уже не обращаться к AS Value
                                    continue;
                                }
                            }
                            curentNode.Nodes.Add(Convert.ToString(i1), lstFp[i1].p.Definition.Name, i1).Tag = 0;
                        }
                        else
                        {
                            curentNode.Nodes.Add(Convert.ToString(i1), lstFp[i1].p.Definition.Name, i1);
                        }

                    }
                    else
                    {
                        // First parameter of a new group. Unlike the same-group branch, the Да/Нет
                        // test is not applied here, so a numeric first leaf of the two special
                        // groups is always tagged 1.
                        curentNode = tree.Nodes.Add(lstFp[i1].GroupParameterS);
                        if (gR == "Зависимости" || gR == "Размеры")
                        {
                            if (lstFp[i1].p.StorageType == Autodesk.Revit.DB.StorageType.Double || lstFp[i1].p.StorageType == Autodesk.Revit.DB.StorageType.Integer)
                            {
                                curentNode.Nodes.Add(Convert.ToString(i1), lstFp[i1].p.Definition.Name, i1).Tag = 1; // ставим заранее тэг, чтоб уже не обращаться к AS Value
                            }
                            else
                            {
                                curentNode.Nodes.Add(Convert.ToString(i1), lstFp[i1].p.Definition.Name, i1).Tag = 0;
                            }
                        }
                        else
                        {
                            curentNode.Nodes.Add(Convert.ToString(i1), lstFp[i1].p.Definition.Name, i1);
                        }
                    }
                }
            
                // For walls, an extra "Проемы" group with a single leaf is appended, and hostCount
                // holds the source's opening count. When that leaf is checked, only candidates
                // with the same PropSOLMEREN.CountOpenings result are kept. The leaf keeps
                // ImageIndex -1, so Obxod_dereva does not record it.
                int hostCount = 0;
                if (elem.GetType() == typeof(Autodesk.Revit.DB.Wall) || elem.GetType() == typeof(Autodesk.Revit.DB.FaceWall)) //стены
                {
                    treenodeR.Text = "Проемы";
                    treenodeS.Text = "Количество проемов";
                    tree.Nodes.Add(treenodeR);
                    treenodeR.Nodes.Add(treenodeS);
                    hostCount = PropSOLMEREN.CountOpenings(elem);
                }
                
                // Checking a node cascades to its children and may open the range box; selecting a
                // leaf refills the range boxes from its title.
                tree.AfterCheck += Tree_AfterCheck;

                TextBox textBox1 = new TextBox();
                this.tree.AfterSelect += new TreeViewEventHandler(tree_AfterSelect);
                // panel1 at the top holds the heading and toggles. panel2 in the middle holds the
                // parameter tree and stretches with the form. panel3 at the bottom holds the range
                // group box and both buttons.
                panel1.Location = new Point(0, 0);
                panel1.Size = new System.Drawing.Size(450, 300);
                panel1.Name = "panel1";
                panel1.TabIndex = 2;
                panel1.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
                panel1.ResumeLayout(false);
                panel1.PerformLayout();
                panel2.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left | AnchorStyles.Right);
                panel2.Location = new Point(0, 300);
                panel2.Name = "panel2";
                panel2.Size = new System.Drawing.Size(450, 220);
                panel2.TabIndex = 5;
                panel2.ResumeLayout(false);
                panel2.PerformLayout();
                panel2.Controls.Add(this.tree);
                panel3.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right);
                panel3.Location = new Point(0, 520);
                panel3.Name = "panel3";
                panel3.Size = new System.Drawing.Size(450, 79);
                panel3.TabIndex = 5;

                panel1.SuspendLayout();
                panel2.SuspendLayout();

                // Toggle rows start at y = 80 and step by checkBox1.Height + 3. Rows computed
                // while that height is 25 land at 108 for checkBox2, 139 for checkBox3 and 251 for
                // checkBox8. Rows computed after ColorCheckBox has set it to 24 land at 164 for
                // checkBox4, 191 for checkBox5 and 218 for checkBox6 and checkBox7.
                checkBox1.Text = "Включая скрытые элементы";
                checkBox1.Height = 25;
                checkBox1.Width = 320;
                checkBox1.Location = new System.Drawing.Point(10, 80);

                checkBox1.Visible = true;
                checkBox2.Text = "Дублировать по всей категории";
                checkBox2.Height = 25;
                checkBox2.Width = 320;
                checkBox2.Location = new System.Drawing.Point(checkBox1.Location.X, checkBox1.Location.Y + checkBox1.Height + 3);
                checkBox2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);

                checkBox3.Height = 25;
                checkBox3.Width = 320;

                checkBox3.Text = "Дублировать по всему семейству";
                checkBox3.Location = new System.Drawing.Point(checkBox1.Location.X, checkBox1.Location.Y + 2 * (checkBox1.Height + 3) + 3);
                checkBox3.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);


                checkBox8.Text = "С отнесением к сметной структуре";
                checkBox8.Height = 25;
                checkBox8.Width = 320;
                checkBox8.Location = new System.Drawing.Point(checkBox1.Location.X, checkBox1.Location.Y + 6 * (checkBox1.Height + 3) + 3);
                checkBox8.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);

                // textBox3 holds the lower bound and textBox4 the upper bound inside groupBox; all
                // three stay hidden until a leaf tagged 1 is selected or checked.
                textBox3.Location = new Point(10, 30);
                textBox3.BorderStyle = BorderStyle.FixedSingle;
                textBox3.Name = "textBox1";
                textBox3.Size = new System.Drawing.Size(50, 20);
                textBox3.TabIndex = 4;
                textBox3.Multiline = true;
                textBox3.Visible = false;

                textBox4.Location = new Point(90, 30);
                textBox4.BorderStyle = BorderStyle.FixedSingle;
                textBox4.Name = "textBox1";
                textBox4.Size = new System.Drawing.Size(50, 20);
                textBox4.TabIndex = 4;
                textBox4.Multiline = true;
                textBox4.Visible = false;

                groupBox.Location = new System.Drawing.Point(25, 10);
                groupBox.Size = new System.Drawing.Size(170, 60);
                groupBox.Text = "Укажите диапазон";
                groupBox.Controls.Add(textBox3);
                groupBox.Controls.Add(textBox4);
                groupBox.Visible = false;


                panel1.Controls.Add(this.checkBox1);
                panel1.Controls.Add(this.checkBox2);
                panel1.Controls.Add(this.checkBox3);
                panel1.Controls.Add(this.checkBox4);
                panel1.Controls.Add(this.checkBox5);
                panel1.Controls.Add(this.checkBox6);
                panel1.Controls.Add(this.checkBox7);
                panel1.Controls.Add(this.checkBox8);

                button1.Text = "Да";
                button1.Location = new System.Drawing.Point(220, 45);
                button1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);

                button2.Text = "Отмена";
                button2.Location = new System.Drawing.Point(320, 45);
                button2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);

                textBox1.BorderStyle = BorderStyle.None;
                textBox1.Location = new Point(10, 10);
                textBox1.Name = "textBox1";
                textBox1.Size = new System.Drawing.Size(400, 90);
                textBox1.TabIndex = 4;
                textBox1.Multiline = true;
                // The heading names the source through Class1.Show_Name_Family_Full followed by
                // the element's Name.
                textBox1.Text += "Параметры элемента" + System.Environment.NewLine + "\""
                    + Class1.Show_Name_Family_Full(elem) + " "
                    + elem.Name 
                    + "\" обязательные для сравнения. "; 
                textBox1.BackColor = System.Drawing.SystemColors.Control;
                panel1.Controls.Add(textBox1);

                label2.Text = "Параметры элемента" + System.Environment.NewLine + "\""
                    + Class1.Show_Name_Family_Full(elem) + " "
                    + elem.Name + "\""
                    + System.Environment.NewLine + " обязательные для сравнения. "; 

                label2.Location = new Point(10, 5);
                label2.Size = new System.Drawing.Size(360, 13);
                label2.TabIndex = 4;
                panel3.Controls.Add(button1);
                panel3.Controls.Add(button2);
                panel3.Controls.Add(groupBox);
                // ColorCheckBox turns each toggle into a flat button and sets its Height to 24,
                // replacing the 25 set above for checkBox1, 2, 3 and 8. CheckBox_Paint then draws
                // the switch graphic on top.
                ColorCheckBox(checkBox1);
                ColorCheckBox(checkBox2);
                ColorCheckBox(checkBox3);
                ColorCheckBox(checkBox4);
                ColorCheckBox(checkBox5);
                ColorCheckBox(checkBox6);
                ColorCheckBox(checkBox7);
                ColorCheckBox(checkBox8);
                checkBox1.Paint += CheckBox_Paint;
                checkBox2.Paint += CheckBox_Paint;
                checkBox3.Paint += CheckBox_Paint;
                checkBox4.Paint += CheckBox_Paint;
                checkBox5.Paint += CheckBox_Paint;
                checkBox6.Paint += CheckBox_Paint;
                checkBox7.Paint += CheckBox_Paint;
                checkBox8.Paint += CheckBox_Paint;

                tree.Location = new Point(10, 0);
                tree.BackColor = System.Drawing.SystemColors.Control;
                tree.BorderStyle = BorderStyle.None;
                tree.Dock = DockStyle.Fill;
                tree.Size = new System.Drawing.Size(380, 220);
                tree.TabIndex = 5;

                form1.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                form1.AutoScaleMode = AutoScaleMode.Font;
                form1.ClientSize = new System.Drawing.Size(450, 600);
                form1.MinimumSize = new System.Drawing.Size(450, 600);
                form1.Name = "SOLMEREN";
                form1.Text = "SOLMEREN";
                form1.Visible = false;
                form1.TopMost = true;
                form1.Controls.Add(panel2);
                form1.Controls.Add(panel3);
                form1.Controls.Add(panel1);
                panel3.ResumeLayout(false);
                form1.ResumeLayout(false);
                form1.PerformLayout();
                // The flagCnVisible locals mirror which toggles are shown. Later decisions mostly
                // test a flag together with its CheckState, so a toggle restored as checked from
                // storage but left hidden has no effect wherever its flag is tested.
                bool flagC4Visible = false;
                checkBox4.Visible = false;
                bool flagC5Visible = false;
                checkBox5.Visible = false;
                checkBox6.Visible = false;
                bool flagC6Visible = false;
                checkBox7.Visible = false;
                bool flagC7Visible = false;
                bool flagC2Visible = true;
                checkBox2.Visible = true;
                bool flagC3Visible = true;
                checkBox3.Visible = true;
                // Да records the tree and confirms. Отмена disposes the form, so ShowDialog
                // returns with Flag_Confirmed still false.
                button1.Click += Button1_Click;


                button2.Click += Button2_Click;

                // For rooms the family toggle is hidden; Obxod_dereva also adds the room name as a
                // required match.
                if (elem.GetType() == typeof(Autodesk.Revit.DB.Architecture.Room))
                {
                    flagC3Visible = false;
                    checkBox3.Visible = false;
                }

                // For rebar, rebar in system and fabric sheets, this toggle widens the search to
                // the host element's category. Its state is passed to Class1.rebarListElement
                // after the dialog.
                if (elem.GetType() == typeof(Autodesk.Revit.DB.Structure.Rebar) || elem.GetType() == typeof(Autodesk.Revit.DB.Structure.RebarInSystem) || elem.GetType() == typeof(Autodesk.Revit.DB.Structure.FabricSheet))
                {
                    checkBox5.Text = "Дублировать по категории элемента-родителя";
                    checkBox5.Height = 25;
                    checkBox5.Width = 320;
                    checkBox5.Location = new System.Drawing.Point(checkBox1.Location.X, checkBox1.Location.Y + 4 * (checkBox1.Height + 3) + 3);
                    checkBox5.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
                    flagC5Visible = true;
                    checkBox5.Visible = true;
                    tree.Enabled = true;
                    tree.CheckBoxes = true;
                }
                List<Autodesk.Revit.DB.ElementId> ElementIdOfPaint = new List<Autodesk.Revit.DB.ElementId>();
                // A non-zero result from Paint.IsPainted shows the paint toggle. Its state is
                // later passed as the last argument to CheckElement or DuplicateWithoutCheck, and
                // on its own it routes the write to CheckElement.
                if (Paint.IsPainted(elem, out ElementIdOfPaint) != 0)
                {
                    checkBox7.Text = "Дублировать свойство АВС для краски";
                    checkBox7.Height = 25;
                    checkBox7.Width = 320;
                    checkBox7.Location = new System.Drawing.Point(checkBox1.Location.X, checkBox1.Location.Y + 5 * (checkBox1.Height + 3) + 3);
                    checkBox7.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
                    flagC7Visible = true;
                    checkBox7.Visible = true;
                }
                // Doors get the host-family toggle. Other categories that can hold several kinds
                // of reinforcement are scanned for rebar and fabric instead. Because these are
                // else-if branches, a door never gets the rebar toggle.
                if (BIC == Autodesk.Revit.DB.BuiltInCategory.OST_Doors)
                {
                    checkBox6.Text = "Дублировать по семейству элемента-родителя";
                    checkBox6.Height = 25;
                    checkBox6.Width = 320;
                    checkBox6.Location = new System.Drawing.Point(checkBox1.Location.X, checkBox1.Location.Y + 5 * (checkBox1.Height + 3) + 3);
                    checkBox6.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
                    flagC6Visible = true;
                    checkBox6.Visible = true;
                }
                else if (CategoriesSOLMEREN.IsCategoryContainFabric(BIC))  // Категория принимает несколько типов арматур
                {
                    // flag becomes true as soon as the first element of any rebar set, or any
                    // fabric sheet inside the source, already has the property per
                    // Class1.ExistSOLMEREN. The fabric scan is skipped once a rebar hit is found.
                    RebarParts rP = new RebarParts(elem);
                    List<Autodesk.Revit.DB.ElementId> lst = new List<Autodesk.Revit.DB.ElementId>();
                    lstRebarSole = rP.GetListRebar(out lst);
                    foreach (RebarJSON r in lstRebarSole)
                    {
                        Autodesk.Revit.DB.ElementId id1 = r.firstId;
                        Autodesk.Revit.DB.Element arm = doc.GetElement(id1);
                        if (Class1.ExistSOLMEREN(arm) == true)
                        {
                            flag = true;
                            break;
                        }
                    }

                    lstFbrSole = rP.GetAllFabricScheet();
                    if (flag == false)
                    {
                        foreach (Autodesk.Revit.DB.ElementId id1 in lstFbrSole)
                        {
                            Autodesk.Revit.DB.Element arm = doc.GetElement(id1);
                            if (Class1.ExistSOLMEREN(arm) == true)
                            {
                                flag = true;
                                break;
                            }
                        }
                    }

                    // When such reinforcement exists, the rebar toggle is shown and every rebar,
                    // rebar in system and fabric sheet instance in the document is wrapped once in
                    // a host object. Class1.GetAllRebarAndRebarSystemForCopy later searches these
                    // three lists for each element that passes the filters.
                    if (flag == true)
                    {
                        checkBox4.Text = "Дублировать на арматуру";
                        checkBox4.Height = 25;
                        checkBox4.Width = 320;
                        checkBox4.Location = new System.Drawing.Point(checkBox1.Location.X, checkBox1.Location.Y + 3 * (checkBox1.Height + 3) + 3);
                        checkBox4.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
                        checkBox4.Visible = true;
                        flagC4Visible = true;

                        Autodesk.Revit.DB.ElementClassFilter classFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.Rebar));
                        Autodesk.Revit.DB.ElementClassFilter classFilter2 = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.RebarInSystem));
                        Autodesk.Revit.DB.ElementClassFilter classFilter3 = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.FabricSheet));
                        Autodesk.Revit.DB.FilteredElementCollector FECollector3 = new Autodesk.Revit.DB.FilteredElementCollector(doc);
                        Autodesk.Revit.DB.FilteredElementCollector FECollector4 = new Autodesk.Revit.DB.FilteredElementCollector(doc);
                        Autodesk.Revit.DB.FilteredElementCollector FECollector5 = new Autodesk.Revit.DB.FilteredElementCollector(doc);

                        Autodesk.Revit.DB.FilteredElementCollector elements1 = FECollector3.WherePasses(classFilter).WhereElementIsNotElementType();
                        FECollector1 = FECollector4.WherePasses(classFilter2).WhereElementIsNotElementType();
                        FECollector2 = FECollector5.WherePasses(classFilter3).WhereElementIsNotElementType();

                        foreach (Autodesk.Revit.DB.Element e1 in elements1)
                        {
                            lstRost.Add(new RebarHost(e1));
                        }
                        foreach (Autodesk.Revit.DB.Element e1 in FECollector1)
                        {
                            lstSys.Add(new RebarSystemHost(e1));
                        }
                        foreach (Autodesk.Revit.DB.Element e1 in FECollector2)
                        {
                            lstFbr.Add(new FabricSheetHost(e1));
                        }
                    }
                }

                // If neither the source nor its reinforcement has the property, nothing can be
                // copied, so the run ends before the form appears.
                if (!Class1.ExistSOLMEREN(elem) && flag == false)
                {
                    Autodesk.Revit.UI.TaskDialog td = new Autodesk.Revit.UI.TaskDialog("АВС");
                    td.TitleAutoPrefix = false;
                    td.Title = "АВС";
                    td.AllowCancellation = true;
                    td.MainContent = "У элемента отсутствует корректно заполненный" + Environment.NewLine + "параметр АВС";
                    td.Show();
                    return Autodesk.Revit.UI.Result.Cancelled;
                }

                // If the source lacks the property but its reinforcement has it, a Yes lets the
                // form open. The later check still cancels the run unless the rebar toggle is
                // checked.
                if (Class1.ExistSOLMEREN(elem) == false & flag == true)
                {
                    Autodesk.Revit.UI.TaskDialog td = new Autodesk.Revit.UI.TaskDialog("АВС");
                    td.TitleAutoPrefix = false;
                    td.Title = "АВС";
                    td.AllowCancellation = true;
                    td.MainContent = "У элемента-родителя отсутствует корректно заполненный параметр АВС. Продолжить назначение по арматурам?";
                    td.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.No | Autodesk.Revit.UI.TaskDialogCommonButtons.Yes;
                    Autodesk.Revit.UI.TaskDialogResult tResult = td.Show();
                    if (tResult == Autodesk.Revit.UI.TaskDialogResult.No)
                    {
                        return Autodesk.Revit.UI.Result.Cancelled;
                    }
                    td.Dispose();
                }

                
                // Elements for which Class1.MayBeMulty is true, and stacked walls, hide both scope
                // toggles. Candidates are then chosen by type or by the stacked-wall rule only.
                if (Class1.MayBeMulty(elem) || BIC == stackedWallCategory)
                {
                    flagC2Visible = false;
                    checkBox2.Visible = false;
                    checkBox3.Visible = false;
                    flagC3Visible = false;
                }
                // These handlers make the category and family toggles exclusive once either is
                // clicked. They are attached after the saved states were applied, so a stored
                // string with both set leaves both checked; the family branch is tested first and
                // wins.
                checkBox2.CheckedChanged += new System.EventHandler(this.CheckBox2_CheckedChanged);
                checkBox3.CheckedChanged += new System.EventHandler(this.CheckBox3_CheckedChanged);
                // Blocks until Да, Отмена or closing; everything below reads the fields the
                // handlers set.
                form1.ShowDialog();

                double iPr = 0;
                double iPrView = 0;
                // Progress text goes to Revit's main window through PropSOLMEREN.SetStatusText,
                // using the current process's main window handle.
                IntPtr MainWindowHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                PropSOLMEREN.SetStatusText(MainWindowHandle, "Выбор элементов для дублирования. Дождитесь окончания процесса.");

                IEnumerable<Autodesk.Revit.DB.Element> candidates = null;
                List<Autodesk.Revit.DB.Element> listForCheck = new List<Autodesk.Revit.DB.Element>();

                // Parts are taken from the active view, or from the whole document when hidden
                // elements are included. AllElemCount counts every part in that scope, the source
                // included. The source needs a part source and exactly one material; otherwise the
                // run ends as Cancelled.
                if (BIC == Autodesk.Revit.DB.BuiltInCategory.OST_Parts)
                {
                    // Части: отбор по исходному элементу и материалу
                    IList<Autodesk.Revit.DB.Element> listParts = null;
                    if (!Flag_IncludeHidden)
                    {
                        listParts = new Autodesk.Revit.DB.FilteredElementCollector(doc, currentView).OfCategory(BIC).ToElements();
                    }
                    else
                    {
                        listParts = new Autodesk.Revit.DB.FilteredElementCollector(doc).OfCategory(BIC).ToElements();
                    }
                    AllElemCount = listParts.Count();
                    Autodesk.Revit.DB.ElementId materialId = null;
                    Autodesk.Revit.DB.ElementId sourceId = Class1.GetPartSource(elem);
                    if (sourceId == null)
                    {
                        Autodesk.Revit.UI.TaskDialog.Show("SOLMEREN", "Не определена категория родительского элемента");
                        return Autodesk.Revit.UI.Result.Cancelled;
                    }
                    ICollection<Autodesk.Revit.DB.ElementId> materialIds = elem.GetMaterialIds(false);
                    if (materialIds.Count != 1)
                    {
                        Autodesk.Revit.UI.TaskDialog.Show("SOLMEREN", "Не определен материал элемента");
                        return Autodesk.Revit.UI.Result.Cancelled;
                    }
                    materialId = materialIds.First();
                    foreach (Autodesk.Revit.DB.Element part in listParts)
                    {
                        // A part is kept when GetPartSource gives the same ElementId and the part
                        // also has exactly one material equal to the source's; ElementId's ==
                        // compares values. The source part passes this test too and stays in the
                        // list.
                        if (Class1.GetPartSource(part) != null && Class1.GetPartSource(part) == sourceId
                            && part.GetMaterialIds(false).Count == 1 && part.GetMaterialIds(false).First() == materialId)
                        {
                            listForCheck.Add(part);
                        }
                    }
                }
                else if (BIC == stackedWallCategory)
                {
                    // Составные стены: отбор по типу и составу типов вложенных стен
                    Autodesk.Revit.DB.Wall wallSourse = elem as Autodesk.Revit.DB.Wall;
                    // Stacked walls must share the source's type and its ordered list of member
                    // wall types. Example: source members typed [T1, T2] match a wall typed [T1,
                    // T2] but not [T2, T1] or [T1], because SequenceEqual compares item by item in
                    // order.
                    IList<Autodesk.Revit.DB.ElementId> memberIds = wallSourse.GetStackedWallMemberIds();
                    List<Autodesk.Revit.DB.ElementId> memberTypeIds = new List<Autodesk.Revit.DB.ElementId>();
                    IList<Autodesk.Revit.DB.Element> walls = new List<Autodesk.Revit.DB.Element>();
                    if (!Flag_IncludeHidden)
                    {
                        walls = new Autodesk.Revit.DB.FilteredElementCollector(doc, currentView).OfCategory(BIC)
                            .Where(e => e.GetTypeId() == wallSourse.GetTypeId()).ToList();
                    }
                    else
                    {
                        walls = new Autodesk.Revit.DB.FilteredElementCollector(doc).OfCategory(BIC)
                            .Where(e => e.GetTypeId() == wallSourse.GetTypeId()).ToList();
                    }
                    List<Autodesk.Revit.DB.Element> wallList = new List<Autodesk.Revit.DB.Element>(walls);
                    AllElemCount = wallList.Count();
                    foreach (Autodesk.Revit.DB.ElementId memberId in memberIds)
                    {
                        Autodesk.Revit.DB.Element member = doc.GetElement(memberId);
                        memberTypeIds.Add(doc.GetElement(member.GetTypeId()).Id);
                    }
                    List<Autodesk.Revit.DB.ElementId> otherTypeIds = new List<Autodesk.Revit.DB.ElementId>();
                    // The source wall is skipped by id. otherTypeIds is reused and cleared after
                    // each comparison, so each wall is compared only with its own member types.
                    foreach (Autodesk.Revit.DB.Element wallItem in wallList)
                    {
                        if (wallItem.Id == elem.Id)
                        {
                            continue;
                        }
                        Autodesk.Revit.DB.Wall stackedWall = wallItem as Autodesk.Revit.DB.Wall;
                        if (stackedWall != null)
                        {
                            foreach (Autodesk.Revit.DB.ElementId otherMemberId in stackedWall.GetStackedWallMemberIds())
                            {
                                Autodesk.Revit.DB.Element otherMember = doc.GetElement(otherMemberId);
                                otherTypeIds.Add(doc.GetElement(otherMember.GetTypeId()).Id);
                            }
                            if (otherTypeIds.SequenceEqual(memberTypeIds))
                            {
                                listForCheck.Add(wallItem);
                            }
                            otherTypeIds.Clear();
                        }
                    }
                }
                else
                {
                    // For other categories, candidates are non-type elements of the source's
                    // category, in the active view or in the whole document, and never the source
                    // itself. candidates is a lazy query, so each later Count or foreach runs it
                    // again.
                    Autodesk.Revit.DB.ElementCategoryFilter ecatf;
                    ecatf = new Autodesk.Revit.DB.ElementCategoryFilter(elem.Category.Id);

                    if (Flag_IncludeHidden)
                    {
                        candidates = new Autodesk.Revit.DB.FilteredElementCollector(doc).WherePasses(ecatf).WhereElementIsNotElementType().Where(e => e.Id != elem.Id);
                    }
                    else
                    {
                        candidates = new Autodesk.Revit.DB.FilteredElementCollector(doc, currentView).WherePasses(ecatf).WhereElementIsNotElementType().Where(e => e.Id != elem.Id);
                    }

                    // The +1 counts the source: 56 other walls give 57.
                    AllElemCount = candidates.Count() + 1;

                    if (BIC == Autodesk.Revit.DB.BuiltInCategory.OST_Doors)
                    {
                        // Определение элемента хоста, чтобы свойства отнести на все элементы из этого хоста
                        Autodesk.Revit.DB.ElementId hostTypeId = new Autodesk.Revit.DB.ElementId(-1);
                        // The source's host type starts as -1 and is replaced only when the door
                        // is a FamilyInstance with a host.
                        Autodesk.Revit.DB.FamilyInstance fi = elem as Autodesk.Revit.DB.FamilyInstance;

                        if (fi != null)
                        {
                            Autodesk.Revit.DB.Element hostVerifiable = fi.Host;

                            if (hostVerifiable != null)
                            {
                                hostTypeId = doc.GetElement(hostVerifiable.Id).GetTypeId();
                            }
                        }
                        // flagC6Visible - Дублировать по семейству элемента-родителя
                        if (flagC6Visible == true && checkBox6.CheckState == System.Windows.Forms.CheckState.Checked)
                        {
                            // With the host-family toggle, only doors whose host has the same type
                            // as the source's host are kept, and hosts of type -1 are excluded. A
                            // source door without a host leaves hostTypeId at -1, so no candidate
                            // passes.
                            candidates = candidates.Where(ee => (ee as Autodesk.Revit.DB.FamilyInstance).Host.GetTypeId() == hostTypeId && !((ee as Autodesk.Revit.DB.FamilyInstance).Host.GetTypeId().IntegerValue == -1));
                        }
                    }

                    // The family toggle keeps candidates whose Show_Name_Family_Full text equals
                    // the source's. The category toggle keeps every candidate. With neither
                    // checked, only candidates of the source's exact type are kept. The family and
                    // type cases reset AllElemCount to the kept count plus the source.
                    if (flagC3Visible == true && checkBox3.Checked)
                    {
                        string nameFam = Class1.Show_Name_Family_Full(elem);
                        foreach (Autodesk.Revit.DB.Element item in candidates)
                        {
                            // Учет имени семейства и типа на запись свойства
                            if (object.Equals(Class1.Show_Name_Family_Full(item), nameFam))
                            {
                                listForCheck.Add(item);
                            }
                        }
                        AllElemCount = listForCheck.Count() + 1;
                    }
                    else if (flagC2Visible == true && checkBox2.Checked)
                    {
                        listForCheck = candidates.ToList();
                    }
                    else if ((flagC2Visible == false && flagC3Visible == false) || (flagC2Visible == true && !checkBox2.Checked
                        && !(flagC3Visible == true && checkBox3.Checked))) // Ни один из чекбоксов не выбран
                    {
                        // A candidate whose type lookup throws is skipped, and so is its progress
                        // step.
                        foreach (Autodesk.Revit.DB.Element item in candidates)
                        {
                            try
                            {
                                if (item.GetTypeId() != null && item.GetTypeId() == idType)
                                {
                                    listForCheck.Add(item);
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            // step is AllElemCount / 10 in integer division, and the status
                            // changes whenever the counter reaches the next multiple. Example: 57
                            // gives step 5, updates at items 0, 5, 10 and so on, and shows
                            // round(25 / 57 * 100) = 44 % at item 25. Below 10 elements the step
                            // is 0 and only item 0 updates. DoEvents lets the window repaint.
                            double step = AllElemCount / 10;
                            if (iPr == iPrView)
                            {
                                System.Windows.Forms.Application.DoEvents();
                                PropSOLMEREN.SetStatusText(MainWindowHandle, "Подготовлено к дублированию "
                                    + Math.Round(iPrView / AllElemCount * 100).ToString() + " % стен.");
                                iPrView += Math.Round(step);
                            }
                            iPr++;
                        }
                        AllElemCount = listForCheck.Count() + 1;
                    }
                }

                // The confirmation is checked only after candidates were gathered; without Да the
                // run ends as Succeeded and the model is unchanged.
                if (Flag_Confirmed == false)
                {
                    return Autodesk.Revit.UI.Result.Succeeded;
                }
                //
                // Создание выборки для дублирования
                //
                List<ElementGroup> _listgroup = new List<ElementGroup>();
                // For reinforcement as the source, Class1.rebarListElement builds the list from
                // the source, the parent-category toggle and the gathered candidates. A result
                // holding only the source means nothing else qualifies.
                if (elem.GetType() == typeof(Autodesk.Revit.DB.Structure.Rebar) || elem.GetType() == typeof(Autodesk.Revit.DB.Structure.RebarInSystem) || elem.GetType() == typeof(Autodesk.Revit.DB.Structure.FabricSheet))
                {
                    candidates = Class1.rebarListElement(elem, (flagC5Visible == true && checkBox5.CheckState == System.Windows.Forms.CheckState.Checked), listForCheck);
                    if (candidates.Count() == 1 && candidates.First().Id == elem.Id)
                    {
                        Autodesk.Revit.UI.TaskDialog.Show("SOLMEREN", "Нет элементов, удовлетворяющих выбранным условиям.");
                        return Autodesk.Revit.UI.Result.Succeeded;
                    }
                    listForCheck = candidates.ToList();
                }
                // EC now counts the elements to filter. The rebar copy runs only when the rebar
                // toggle is both shown and checked.
                EC = listForCheck.Count();
                bool flagRebar = flagC4Visible && checkBox4.CheckState == System.Windows.Forms.CheckState.Checked;

                iPr = 0;
                iPrView = 0;
                // With the openings leaf checked, a candidate needs the source's opening count. It
                // is then kept when Class1.CheckExistParametersForDuplicate returns false for the
                // recorded parameters and ranges. For kept elements, reinforcement groups are
                // gathered when the rebar or estimate-structure toggle is on.
                foreach (Autodesk.Revit.DB.Element item in listForCheck)
                {
                    if (treenodeS.Checked && hostCount != PropSOLMEREN.CountOpenings(item))
                    {
                        continue;
                    }
                    if (!Class1.CheckExistParametersForDuplicate(ListCheckTree, lstFp, item))
                    {
                        elementsDuble.Add(item);
                        if (flagRebar || checkBox8.Checked)
                        {
                            _listgroup.AddRange(Class1.GetAllRebarAndRebarSystemForCopy(item.Id, lstRost, lstSys, lstFbr));
                        }
                    }
                    // Same progress scheme as the type loop, with EC as the base.
                    double step = EC / 10;
                    if (iPr == iPrView)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        PropSOLMEREN.SetStatusText(MainWindowHandle, "Подготовлено к дублированию "
                           + Math.Round(iPrView / EC * 100).ToString() + " % элементов");
                        iPrView += Math.Round(step);
                    }
                    iPr++;
                }

                // The source's own reinforcement groups are always added, whatever the toggles, so
                // the reinforcement-only prompt below can appear even when no other element
                // passed.
                List<ElementGroup> armGroups = Class1.GetAllRebarAndRebarSystemForCopy(elem.Id, lstRost, lstSys, lstFbr);
                _listgroup.AddRange(armGroups);
                // With the estimate-structure toggle, GetSmetXML.SetIdContainsWithArm receives the
                // source id as text, the kept elements and every gathered group.
                if (checkBox8.Checked)
                {
                    System.Windows.Forms.Application.DoEvents();
                    PropSOLMEREN.SetStatusText(MainWindowHandle, "Отнесение элементов к сметной структуре ");
                    GetSmetXML.SetIdContainsWithArm(doc, Convert.ToString(elem.Id), elementsDuble, _listgroup);
                }

                StringBuilder sb = new StringBuilder();
                string elemName = string.Empty;
                // Принимаем для отображения значение "Имя" помещения
                if (elem.GetType() == typeof(Autodesk.Revit.DB.Architecture.Room))
                {
                    elemName = elem.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ROOM_NAME).AsString();
                }
                else
                {
                    elemName = elem.Name;
                }

                Autodesk.Revit.UI.TaskDialog tsd = new Autodesk.Revit.UI.TaskDialog("Диалог");
                DuplicateSOLMEREN duplSolmeren = null;

                // The category matching this cast value gets the constructor that takes the
                // category, and stacked walls get the constructor with the extra int. Any other
                // source gets a duplicator only if it has the property. Otherwise duplSolmeren
                // stays null and only reinforcement can be written.
                if (SetSOLMERENMain.GetBuiltInCategory(elem.Category) == unchecked((Autodesk.Revit.DB.BuiltInCategory)(-2000980)))
                {
                    duplSolmeren = new DuplicateSOLMEREN(elem, unchecked((Autodesk.Revit.DB.BuiltInCategory)(-2000980)));
                }
                else if (BIC == stackedWallCategory)
                {
                    duplSolmeren = new DuplicateSOLMEREN(elem, 1);
                }
                else if (Class1.ExistSOLMEREN(elem) == true)
                {
                    duplSolmeren = new DuplicateSOLMEREN(elem);
                }

                List<Autodesk.Revit.DB.ElementId> ListElementIdInsertTag = new List<Autodesk.Revit.DB.ElementId>();
                List<Autodesk.Revit.DB.ElementId> ListIdtag = new List<Autodesk.Revit.DB.ElementId>();

                // From here on, EC is the number of elements that passed the filters.
                EC = elementsDuble.Count;
                // Without the rebar toggle, the source must carry the property itself. This
                // catches the case where the user chose earlier to continue with reinforcement but
                // did not tick the toggle.
                if (checkBox4.CheckState != System.Windows.Forms.CheckState.Checked)
                {
                    if (Class1.ExistSOLMEREN(elem) == false)
                    {
                        Autodesk.Revit.UI.TaskDialog td = new Autodesk.Revit.UI.TaskDialog("АВС");
                        td.TitleAutoPrefix = false;
                        td.Title = "АВС";
                        td.AllowCancellation = true;
                        td.MainContent = string.Concat("У элемента отсутствует корректно заполненный", Environment.NewLine, "параметр АВС");
                        td.Show();
                        return Autodesk.Revit.UI.Result.Cancelled;
                    }
                }
                tsd.TitleAutoPrefix = false;
                tsd.Title = "АВС";
                tsd.AllowCancellation = true;
                // The prompt states how many of AllElemCount elements will be written. With no
                // element but gathered groups, it asks about reinforcement only; with neither, the
                // run ends as Cancelled.
                if (duplSolmeren != null && EC != 0)
                {
                    tsd.MainContent = string.Concat("Установить значение АВС для  ", EC.ToString(),
                        " элементов \" ", Class1.Show_Name_Family_Full(elem), " ", elemName,
                        "\"  из ", AllElemCount.ToString() + ".");
                }
                else if (_listgroup.Count != 0)
                {
                    tsd.MainContent = "Установить значение АВС только для арматур?";
                }
                else
                {
                    MessageBox.Show("Элементы, подходящие для дублирования не найдены", "SOLMEREN");
                    return Autodesk.Revit.UI.Result.Cancelled;
                }
                tsd.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.No | Autodesk.Revit.UI.TaskDialogCommonButtons.Yes;

                //
                // ОСНОВНОЙ СЛУЧАЙ
                //
                if (tsd.Show() == Autodesk.Revit.UI.TaskDialogResult.Yes)  //основной случай
                {
                    iPr = 0;
                    iPrView = 0;
                    PropSOLMEREN.SetStatusText(MainWindowHandle, "Будет обработано " + EC.ToString() + " элементов. Дождитесь окончания процесса.");
                    // The reinforcement copy runs in one transaction. For each rebar set, groups
                    // matching its first bar's type and shape are split into those outside model
                    // groups (memberGroup -1) and those inside. Ids written, and the set's own
                    // ids, are collected for the final selection. An exception in one set skips
                    // just that set.
                    if (flagRebar)
                    {
                        Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(doc, "Дублирование");
                        transaction.Start();
                        Autodesk.Revit.DB.ElementId lastFabricTypeId = new Autodesk.Revit.DB.ElementId(-1);
                        foreach (RebarJSON rebarJson in lstRebarSole)
                        {
                            List<Autodesk.Revit.DB.ElementId> copiedIds = new List<Autodesk.Revit.DB.ElementId>();
                            Autodesk.Revit.DB.ElementId firstRebarId = rebarJson.listId.First();
                            try
                            {
                                Autodesk.Revit.DB.Element rebarElement = doc.GetElement(firstRebarId);
                                Autodesk.Revit.DB.ElementId shapeId = new Autodesk.Revit.DB.ElementId(-1);
                                Autodesk.Revit.DB.ElementId rebarTypeId = rebarElement.GetTypeId();
                                if (rebarElement is Autodesk.Revit.DB.Structure.Rebar)
                                {
                                    shapeId = ((Autodesk.Revit.DB.Structure.Rebar)rebarElement).GetShapeId();
                                }
                                else
                                {
                                    Autodesk.Revit.DB.Structure.RebarInSystem rebarInSystem = rebarElement as Autodesk.Revit.DB.Structure.RebarInSystem;
                                    if (rebarInSystem != null)
                                    {
                                        shapeId = rebarInSystem.RebarShapeId;
                                    }
                                }
                                List<ElementGroup> singleGroups = new List<ElementGroup>();
                                List<ElementGroup> inGroups = new List<ElementGroup>();
                                foreach (ElementGroup group in _listgroup)
                                {
                                    if (group.typeId == rebarTypeId && shapeId == group.shapeId)
                                    {
                                        if (group.memberGroup != -1)
                                        {
                                            inGroups.Add(group);
                                        }
                                        else
                                        {
                                            singleGroups.Add(group);
                                        }
                                    }
                                }
                                // The definition comes from the source element's parameter, not
                                // the rebar's. SetAllowVaryBetweenGroups changes that definition
                                // in the document, so it is allowed only around the grouped write
                                // and switched back to false right after.
                                Autodesk.Revit.DB.InternalDefinition definition = elem.get_Parameter(guidSOLMEREN).Definition as Autodesk.Revit.DB.InternalDefinition;
                                DuplicateSOLMEREN duplRebar = new DuplicateSOLMEREN(rebarElement, true);
                                duplRebar.DuplicateWithoutCheckArm(commandData, singleGroups, out copiedIds);
                                ListElementIdInsertTag.AddRange(copiedIds);
                                definition.SetAllowVaryBetweenGroups(doc, true);
                                duplRebar.DuplicateWithoutCheckArm(commandData, inGroups, out copiedIds);
                                definition.SetAllowVaryBetweenGroups(doc, false);
                                ListElementIdInsertTag.AddRange(copiedIds);
                                ListElementIdInsertTag.AddRange(rebarJson.listId);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Fabric sheets follow the same split, matched by type only. A sheet is
                        // skipped when its type equals the previous sheet's, so only back-to-back
                        // repeats are skipped: types A, A, B, A are processed as A, B, A.
                        foreach (Autodesk.Revit.DB.ElementId fabricId in lstFbrSole)
                        {
                            Autodesk.Revit.DB.Element fabricElement = doc.GetElement(fabricId);
                            Autodesk.Revit.DB.ElementId fabricTypeId = fabricElement.GetTypeId();
                            if (fabricTypeId == lastFabricTypeId)
                            {
                                continue;
                            }
                            lastFabricTypeId = fabricTypeId;
                            List<ElementGroup> singleGroups = new List<ElementGroup>();
                            List<ElementGroup> inGroups = new List<ElementGroup>();
                            foreach (ElementGroup group in _listgroup)
                            {
                                if (group.typeId == fabricTypeId)
                                {
                                    if (group.memberGroup != -1)
                                    {
                                        inGroups.Add(group);
                                    }
                                    else
                                    {
                                        singleGroups.Add(group);
                                    }
                                }
                            }
                            List<Autodesk.Revit.DB.ElementId> copiedIds = new List<Autodesk.Revit.DB.ElementId>();
                            Autodesk.Revit.DB.InternalDefinition definition = elem.get_Parameter(guidSOLMEREN).Definition as Autodesk.Revit.DB.InternalDefinition;
                            DuplicateSOLMEREN duplFabric = new DuplicateSOLMEREN(fabricElement, true);
                            duplFabric.DuplicateWithoutCheckArm(commandData, singleGroups, out copiedIds);
                            ListElementIdInsertTag.AddRange(copiedIds);
                            definition.SetAllowVaryBetweenGroups(doc, true);
                            duplFabric.DuplicateWithoutCheckArm(commandData, inGroups, out copiedIds);
                            definition.SetAllowVaryBetweenGroups(doc, false);
                            ListElementIdInsertTag.AddRange(copiedIds);
                        }
                        transaction.Commit();
                    }

                    if (duplSolmeren != null)
                    {
                        // With a scope toggle or the paint toggle on, CheckElement writes the
                        // property. If the source's value is the literal "@@@",
                        // LikeSetSOLMEREN.SetForCopy handles the kept elements plus the source,
                        // and the run ends there. Stacked walls use DuplicateForStackedWall and
                        // everything else DuplicateWithoutCheck; the error text goes into sb.
                        if (flagC2Visible == true && checkBox2.CheckState == System.Windows.Forms.CheckState.Checked || flagC3Visible == true && checkBox3.CheckState == System.Windows.Forms.CheckState.Checked || flagC7Visible == true && checkBox7.Checked)
                        {
                            if (duplSolmeren.val == "@@@")
                            {
                                elementsDuble.Add(elem);
                                new LikeSetSOLMEREN().SetForCopy(commandData, elementsDuble);
                                return Autodesk.Revit.UI.Result.Succeeded;
                            }
                            else
                            {
                                sb.Append(duplSolmeren.CheckElement(commandData, elementsDuble, out GroupIdsMain, flagC7Visible == true && checkBox7.Checked));
                            }
                        }
                        else if (SetSOLMERENMain.GetBuiltInCategory(elem.Category) == stackedWallCategory)
                        {
                            string errorWall = DuplicateForStackedWall((Autodesk.Revit.DB.Wall)elem, commandData, elementsDuble, out GroupIdsMain);
                            if (!string.IsNullOrEmpty(errorWall))
                            {
                                sb.Append("\n" + errorWall);
                            }
                        }
                        else
                        {
                            sb.Append(duplSolmeren.DuplicateWithoutCheck(commandData, elementsDuble, out GroupIdsMain, flagC7Visible == true && checkBox7.Checked));
                        }

                        // When any error text exists, the user can save it to a file through
                        // Class1.SaveTextToFile.
                        if (sb.Length != 0)
                        {
                            Autodesk.Revit.UI.TaskDialog tdNext = new Autodesk.Revit.UI.TaskDialog("АВС");
                            tdNext.TitleAutoPrefix = false;
                            tdNext.Title = "АВС";
                            tdNext.AllowCancellation = true;
                            tdNext.MainContent = "У некоторых элементов отсутствуют параметры для назначения свойства АВС." + Environment.NewLine + Environment.NewLine + "Cохранить информацию в файл?";
                            tdNext.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.No | Autodesk.Revit.UI.TaskDialogCommonButtons.Yes;
                            Autodesk.Revit.UI.TaskDialogResult res = tdNext.Show();
                            if (res == Autodesk.Revit.UI.TaskDialogResult.Yes)
                            {
                                Class1.SaveTextToFile(sb.ToString());
                            }
                            if (res == Autodesk.Revit.UI.TaskDialogResult.No)
                            {
                                tdNext.Dispose();
                            }
                        }

                        // GroupIdsMain is the list filled by the chosen write call. If it is null,
                        // nothing counts as written and the run ends as Cancelled.
                        if (GroupIdsMain == null)
                        {
                            MessageBox.Show("Элементы, подходящие для дублирования не найдены", "SOLMEREN");
                            return Autodesk.Revit.UI.Result.Cancelled;
                        }
                        int setCount = GroupIdsMain.Count;
                        // The reported count is GroupIdsMain.Count; the longer wording is used
                        // when reinforcement ids were also written.
                        if (ListElementIdInsertTag.Count == 0 && ListIdtag.Count == 0)
                        {
                            MessageBox.Show("Установлено значение АВС для  " + setCount.ToString()
                             + " элементов \" " + Class1.Show_Name_Family_Full(elem)
                             + " " + elem.Name + "\"  из " + AllElemCount.ToString() + ".");
                        }
                        else
                        {
                            MessageBox.Show("Установлено значение АВС для  " + setCount.ToString()
                             + " элементов \" " + Class1.Show_Name_Family_Full(elem)
                             + " " + elem.Name + "\"  из " + AllElemCount.ToString() + "."
                             + "Дублирование произведено с учетом армирования элементов.");
                        }
                    }
                    else if (ListElementIdInsertTag.Count != 0 || ListIdtag.Count != 0)
                    {
                        MessageBox.Show("Установлено значение АВС для  " + (ListElementIdInsertTag.Count + ListIdtag.Count).ToString() + " арматур");
                    }
                    // The source, the written elements and the reinforcement ids become the new
                    // selection. When duplSolmeren is null, GroupIdsMain is still the empty list
                    // created at the start, so the selection holds the source and the
                    // reinforcement.
                    GroupIdsMain.Add(elem.Id);
                    GroupIdsMain.AddRange(ListElementIdInsertTag);
                    GroupIdsMain.AddRange(ListIdtag);
                    selection.SetElementIds(GroupIdsMain);

                    // Сохранение состояния флажков
                    StringBuilder strb = new StringBuilder();
                    // The toggles are saved as eight '0'/'1' characters in checkbox order; for
                    // example, only checkBox2 and checkBox4 on gives "01010000". store.Write
                    // changes the document, so it needs its own transaction.
                    for (int i = 0; i < 8; i++)
                    {
                        if (listCheckBox[i].CheckState == System.Windows.Forms.CheckState.Checked)
                        {
                            strb.Append(1.ToString());
                        }
                        else
                            strb.Append(0.ToString());
                    }
                    using (Autodesk.Revit.DB.Transaction tx = new Autodesk.Revit.DB.Transaction(doc, "Сохранение настроек"))
                    {
                        tx.Start();
                        store.Write(strb.ToString());
                        tx.Commit();
                    }

                    Guid GuidCostTable = new Guid("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");
                    //
                    // Обнуление стоимости
                    //
                    {
                        Autodesk.Revit.DB.Transaction transactionNext = new Autodesk.Revit.DB.Transaction(doc, "Удаление стоимости");

                        transactionNext.Start();
                        // Every selected element that has the cost parameter named by
                        // GuidCostTable gets 0 through the int overload of Parameter.Set; elements
                        // without that parameter are skipped.
                        foreach (Autodesk.Revit.DB.ElementId idnew in GroupIdsMain)
                        {
                            Autodesk.Revit.DB.Parameter prNew = doc.GetElement(idnew).get_Parameter(GuidCostTable);
                            if (prNew != null)
                                prNew.Set(0);
                        }

                        transactionNext.Commit();

                        // When NavigatorForm.formCreate is true, the two static events pass the
                        // processed ids to their subscribers, onCount also passing the source's
                        // property text from Class1.GetParameterSOLMEREN.
                        if (NavigatorForm.formCreate)
                        {
                            string valueSOLMEREN = Class1.GetParameterSOLMEREN(elem).AsString();
                            onCount(GroupIdsMain, valueSOLMEREN, doc);
                            onCountCost(GroupIdsMain, doc);
                        }

                        return Autodesk.Revit.UI.Result.Succeeded;
                    }
                }
                else return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Raised by PickObject when the user cancels the pick.
                return Autodesk.Revit.UI.Result.Cancelled;
            }
            catch (Exception)
            {
                // Any other exception ends the run silently as Cancelled; transactions already
                // committed stay in the model.
                return Autodesk.Revit.UI.Result.Cancelled;
            }
        }

        /// <summary>
        /// Checking the family toggle while the category toggle is on clears the category toggle;
        /// CheckBox2_CheckedChanged does the reverse.
        /// </summary>
        private void CheckBox3_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox2.CheckState == System.Windows.Forms.CheckState.Checked && checkBox3.CheckState == System.Windows.Forms.CheckState.Checked)
            {
                checkBox2.CheckState = System.Windows.Forms.CheckState.Unchecked;
            }
        }

        private void CheckBox2_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox2.CheckState == System.Windows.Forms.CheckState.Checked && checkBox3.CheckState == System.Windows.Forms.CheckState.Checked)
            {
                checkBox3.CheckState = System.Windows.Forms.CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Reads the value as display text (code 0), raw string (code 1) or a metric conversion
        /// from Class1.FootToMetresMM (code 2); any other code leaves the text empty. The number
        /// from Class1.GetFirstDigital is compared inclusively, so begin 100 and end 300 accept
        /// both 100 and 300.
        /// </summary>
        public static bool InRange(Autodesk.Revit.DB.Parameter parameter, double begin, double end, int code)
        {
            string value = string.Empty;
            if (code == 0)
            {
                value = parameter.AsValueString();
            }
            else if (code == 1)
            {
                value = parameter.AsString();
            }
            else if (code == 2)
            {
                value = Class1.FootToMetresMM(parameter, true).ToString();
            }
            double res = Convert.ToDouble(Class1.GetFirstDigital(value));
            if (begin <= res && res <= end)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only leaves react. For a leaf tagged 1 in the two special groups, the bounds are parsed
        /// from a title such as "Высота Диапазон= 100-300". The space is at index 6, so begin
        /// starts 11 characters later at 17 and runs to the hyphen at 20, giving "100"; end is
        /// "300". A "*" bound becomes an empty box.
        /// </summary>
        private void tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.GetNodeCount(false) == 0)
            {
                // Every leaf of these two groups was given an int Tag when the tree was built, so
                // the cast below holds for them.
                if (e.Node.Parent.Text == "Зависимости" || e.Node.Parent.Text == "Размеры")
                {
                    if ((int)e.Node.Tag == 1)
                    {
                        nodeSelected = e.Node;
                        string title = nodeSelected.Text;
                        string begin = string.Empty;
                        string end = string.Empty;
                        if (title.Contains("Диапазон"))
                        {
                            int indexdiapason = title.IndexOf(" Диапазон");
                            // In the "*-300" form there is no space after '=', so the 11-character
                            // offset lands on the hyphen and begin comes out empty, the same
                            // result as the "*" case.
                            int indexdefis = title.IndexOf("-", indexdiapason);
                            begin = title.Substring(indexdiapason + 11, indexdefis - indexdiapason - 11);
                            end = title.Substring(indexdefis + 1, title.Length - indexdefis - 1);

                        }
                        if (begin == "*")
                        {
                            begin = string.Empty;
                        }
                        if (end == "*")
                        { end = string.Empty; }
                        // Handlers from earlier selections are still attached while the boxes are
                        // filled, so each assignment rebuilds the node title from both boxes. Once
                        // both are set, the title again matches the parsed bounds.
                        textBox3.Text = begin;
                        textBox4.Text = end;

                        textBox3.Visible = true;
                        textBox4.Visible = true;
                        groupBox.Visible = true;
                    }
                    else
                    {
                        textBox3.Visible = false;
                        textBox4.Visible = false;
                        groupBox.Visible = false;
                    }

                    // Removing before adding leaves exactly one subscription of each handler,
                    // however often leaves are selected.
                    textBox3.TextChanged -= new EventHandler(textBox3_TextChanged);
                    textBox4.TextChanged -= new EventHandler(textBox4_TextChanged);
                    textBox3.TextChanged += new EventHandler(textBox3_TextChanged);
                    textBox4.TextChanged += new EventHandler(textBox4_TextChanged);
                }
                else
                {
                    textBox3.Visible = false;
                    textBox4.Visible = false;
                    groupBox.Visible = false;
                }
            }
        }

        /// <summary>
        /// Disposing closes the modal form; Flag_Confirmed stays false, so Execute stops after
        /// gathering candidates.
        /// </summary>
        private void Button2_Click(object sender, EventArgs e)
        {
            form1.Dispose();
        }

        private void Tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Owner-drawn text lets tree_DrawNode keep the selected node highlighted when the tree
            // loses focus, for example while a range box is being typed in.
            tree.DrawMode = TreeViewDrawMode.OwnerDrawText;

            tree.HideSelection = false;
            tree.DrawNode += new DrawTreeNodeEventHandler(tree_DrawNode);
            // Checking or unchecking a node copies its state to its children, and each of those
            // changes raises AfterCheck again, so the state flows down the whole subtree. The two
            // special groups are excluded, so their leaves are chosen one by one.
            if (e.Node.Text != "Зависимости" && e.Node.Text != "Размеры")
                SelectAllSubnodes(e.Node);
            if (e.Node.GetNodeCount(false) == 0)
            {
                if (e.Node.Parent.Text == "Зависимости" || e.Node.Parent.Text == "Размеры")
                {
                    // A leaf tagged 1 becomes the selected node when its check changes, which also
                    // raises AfterSelect and fills the range boxes from its title.
                    if ((int)e.Node.Tag == 1)
                    {
                        nodeSelected = e.Node;
                        tree.SelectedNode = nodeSelected;
                        textBox3.Visible = true;
                        textBox4.Visible = true;
                        groupBox.Visible = true;
                    }
                    else
                    {
                        textBox3.Visible = false;
                        textBox4.Visible = false;
                        groupBox.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Cтили полей формы по выделению
        /// </summary>
        /// <param name="e"></param>
        private void tree_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Текущий узел
            if (e.Node == null)
                return;
            // Текущий узел выбран
            bool nodeSelected = (e.State & TreeNodeStates.Selected) == TreeNodeStates.Selected;
            // Дерево теряет фокус
            bool treeNotFocused = !(e.Node.TreeView.Focused);
            // Текущий узел не выбран или дерево в фокусе
            if (!nodeSelected || !treeNotFocused)
            {
                // Unselected nodes, and the selected node while the tree has focus, keep the
                // normal drawing.
                e.DrawDefault = true;
                return;
            }
            // Шрифт текущего узла, если он установлен, или шрифт дерева
            Font font = e.Node.NodeFont ?? e.Node.TreeView.Font;
            // Цвет кисти заливки
            Brush brush = SystemBrushes.Highlight;
            // Highlight background with highlight text reproduces the focused-selection look on an
            // unfocused tree.
            e.Graphics.FillRectangle(brush, e.Bounds);
            // Цвет закрашивания текста
            Color color = SystemColors.HighlightText;
            // Рисование текста
            TextRenderer.DrawText(e.Graphics, e.Node.Text, font, e.Bounds, color, TextFormatFlags.Default);
        }


        /// <summary>
        /// Rebuilds the selected node's title from both boxes after stripping any " Диапазон"
        /// suffix. Both bounds give "Высота Диапазон= 100-300", only the lower gives "Высота
        /// Диапазон= 100-*", only the upper gives "Высота Диапазон=*-300", and none gives "Высота".
        /// Obxod_dereva parses exactly these forms.
        /// </summary>
        private void textBox3_TextChanged(object sender, EventArgs e)
        {
            string title = nodeSelected.Text;
            if (title.Contains("Диапазон"))
            {
                int indexdiapason = title.IndexOf(" Диапазон");
                title = title.Substring(0, indexdiapason);
            }
            // A value rejected by Class1.Has_Only_Digital is cleared. Clearing raises TextChanged
            // again, and that nested call rebuilds the title from the empty box.
            if (!(Class1.Has_Only_Digital(textBox3.Text)))
            {
                MessageBox.Show("В качестве граничных значений диапазона необходимо задавать число.");
                textBox3.Text = string.Empty;
                return;
            }
            if (string.IsNullOrEmpty(textBox3.Text) && !(string.IsNullOrEmpty(textBox4.Text)))
            {
                nodeSelected.Text = title + " Диапазон=*-" + textBox4.Text;
            }
            else if (!(string.IsNullOrEmpty(textBox3.Text)) && !(string.IsNullOrEmpty(textBox4.Text)))
            {
                nodeSelected.Text = title + " Диапазон= " + textBox3.Text + "-" + textBox4.Text;
                return;
            }
            else if (string.IsNullOrEmpty(textBox3.Text) && string.IsNullOrEmpty(textBox4.Text))
            {
                nodeSelected.Text = title;
            }
            else if (!(string.IsNullOrEmpty(textBox3.Text)) && string.IsNullOrEmpty(textBox4.Text))
            {
                nodeSelected.Text = title + " Диапазон= " + textBox3.Text + "-*";
            }
        }

        private void textBox4_TextChanged(object sender, EventArgs e)
        {
            // Same rebuild for the upper bound. After clearing a rejected value, this method goes
            // on, so the title is rebuilt both in the nested call and here.
            if (!(Class1.Has_Only_Digital(textBox4.Text)))
            {
                MessageBox.Show("В качестве граничных значений диапазона необходимо задавать число.");
                textBox4.Text = string.Empty;
            }
            string title = nodeSelected.Text;
            if (title.Contains("Диапазон"))
            {
                int indexdiapason = title.IndexOf(" Диапазон");
                title = title.Substring(0, indexdiapason);
            }
            if (string.IsNullOrEmpty(textBox3.Text) && !(string.IsNullOrEmpty(textBox4.Text)))
            {
                nodeSelected.Text = title + " Диапазон=*-" + textBox4.Text;
            }
            else if (!(string.IsNullOrEmpty(textBox3.Text)) && !(string.IsNullOrEmpty(textBox4.Text)))
            {
                nodeSelected.Text = title + " Диапазон= " + textBox3.Text + "-" + textBox4.Text;
            }
            else if (string.IsNullOrEmpty(textBox3.Text) && string.IsNullOrEmpty(textBox4.Text))
            {
                nodeSelected.Text = title;
            }
            else if (!(string.IsNullOrEmpty(textBox3.Text)) && string.IsNullOrEmpty(textBox4.Text))
            {
                nodeSelected.Text = title + " Диапазон= " + textBox3.Text + "-*";
            }
        }
        /// <summary>
        /// Only direct children are set here; deeper levels follow through the AfterCheck events
        /// these assignments raise.
        /// </summary>
        private void SelectAllSubnodes(TreeNode treeNode)
        {
            foreach (TreeNode tn in treeNode.Nodes)
            {
                tn.Checked = treeNode.Checked;
            }
        }

        /// <summary>
        /// The transparent checked back colour keeps the button look from changing when checked, so
        /// the checked state shows through the graphic CheckBox_Paint draws.
        /// </summary>
        public void ColorCheckBox(CheckBox ch)
        {
            ch.Appearance = Appearance.Button;
            ch.BackColor = System.Drawing.SystemColors.Control;
            ch.FlatAppearance.BorderColor = Color.LightGray;
            ch.FlatAppearance.BorderSize = 0;
            ch.FlatAppearance.CheckedBackColor = Color.Transparent;
            ch.FlatAppearance.MouseDownBackColor = Color.FromArgb(224, 224, 224);
            ch.FlatAppearance.MouseOverBackColor = Color.FromArgb(224, 224, 224);
            ch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            ch.ForeColor = System.Drawing.SystemColors.ControlText;
            ch.UseVisualStyleBackColor = false;
            ch.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            ch.AutoSize = false;
            ch.Height = 24;
        }

        /// <summary>
        /// Draws a switch 280 pixels right of the clip rectangle's left edge. Checked shows a
        /// filled blue track with a white knob on the right; unchecked shows a grey outline with a
        /// grey knob on the left.
        /// </summary>
        private void CheckBox_Paint(object sender, PaintEventArgs e)
        {
            CheckBox ch = (CheckBox)sender;
            Point position = new Point(e.ClipRectangle.Left + 280, e.ClipRectangle.Top + 4);
            Graphics g = e.Graphics;
            Pen blue_pen = new Pen(Color.Blue);
            Pen white_pen = new Pen(Color.White);
            Pen gray_pen = new Pen(Color.Gray);
            if (ch.Checked)
            {
                using (Font wingdings = new Font("Wingdings", 14))
                {
                    g.DrawEllipse(blue_pen, position.X, position.Y, 35, 15);
                    g.FillEllipse(Brushes.Blue, position.X, position.Y, 30, 15);
                    g.DrawEllipse(white_pen, position.X + 20, position.Y - 2, 18, 18);
                    g.FillEllipse(Brushes.White, position.X + 20, position.Y - 2, 18, 18);
                }
            }
            else
            {
                g.DrawEllipse(gray_pen, position.X, position.Y, 35, 15);
                g.DrawEllipse(gray_pen, position.X, position.Y - 2, 18, 18);
                g.FillEllipse(Brushes.Gray, position.X, position.Y - 2, 18, 18);
            }

        }

        /// <summary>
        /// Records the hidden-elements toggle and the confirmation, turns the checked tree into
        /// ListCheckTree, and closes the form so ShowDialog returns. These flags only ever become
        /// true here.
        /// </summary>
        private void Button1_Click(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
            {
                Flag_IncludeHidden = true;
            }

            Flag_Confirmed = true;
            foreach (TreeNode tn in tree.Nodes)
            {
                Obxod_dereva(tn);
            }

            form1.Close();
        }

        /// <summary>
        /// Walks one node's children. Assigning the loop item to root does not disturb the loop,
        /// because foreach already holds the enumerator of the original collection. Only checked
        /// nodes whose ImageIndex is not -1, the parameter leaves, are recorded and descended into.
        /// </summary>
        private void Obxod_dereva(TreeNode root)
        {
            if (root.Nodes != null)
            {
                foreach (object item in root.Nodes)
                {
                    root = (TreeNode)item;
                    // For a room whose category toggle is shown but off, the node titled "Имя" is
                    // recorded whether it is checked or not, so rooms must match by name unless
                    // the whole category is chosen.
                    if (elem.GetType() == typeof(Autodesk.Revit.DB.Architecture.Room) && (checkBox2.Visible && checkBox2.CheckState != System.Windows.Forms.CheckState.Checked && root.Text == "Имя"))
                    {
                        IndexText it = new IndexText();
                        it.index = root.ImageIndex;
                        ListCheckTree.Add(it);
                    }
                    else
                    {
                        if (root.Checked && root.ImageIndex != -1)
                        {
                            IndexText it = new IndexText();
                            it.index = root.ImageIndex;
                            if (root.Text.Contains(" Диапазон="))
                            {
                                //текст=200 Диапазон=100-300
                                it.HasRange = true;
                                string title = root.Text;
                                int indexdiapason = title.IndexOf(" Диапазон");
                                int indexdefis = title.IndexOf("-", indexdiapason);
                                double begin = 0;
                                double end = 0;
                                string beginstr = title.Substring(indexdiapason + 10, indexdefis - indexdiapason - 10).Replace('.', ',');
                                string endstr = title.Substring(indexdefis + 1, title.Length - indexdefis - 1).Replace('.', ',');
                                if (beginstr == "*")
                                { begin = -27041978; }
                                else { begin = Convert.ToDouble(beginstr); }
                                if (endstr == "*")
                                { end = 27041978; }
                                else { end = Convert.ToDouble(endstr); }

                                it.begin = begin;
                                it.end = end;
                            }
                            ListCheckTree.Add(it);
                            // Recursing into a leaf finds no children and returns.
                            Obxod_dereva(root);
                        }
                    }
                }
            }
        }

        // Дублирование назначения АВС для наследуемых стен
        public static string DuplicateForStackedWall(Autodesk.Revit.DB.Wall wall, Autodesk.Revit.UI.ExternalCommandData cData, List<Autodesk.Revit.DB.Element> walls, out List<Autodesk.Revit.DB.ElementId> elemCopy)
        {
            // Copies the source stacked wall's stored property text onto each given wall,
            // rewriting the element ids inside it to suit each wall. It fills elemCopy with the
            // walls that were stored and returns the collected error text.
            elemCopy = new List<Autodesk.Revit.DB.ElementId>();
            Autodesk.Revit.DB.Document doc = wall.Document;
            SOLMERENForDataStorage ds = new SOLMERENForDataStorage();
            string st = ds.GetTextSOLMEREN(wall);
            // The text is split on '?'. Each non-empty piece is rewritten for the target wall, and
            // the pieces are rejoined with a leading '?' each: "?a?b" yields "", "a", "b" and
            // becomes "?a'?b'".
            char[] delimeter = { '?' };
            string[] mass = st.Split(delimeter);
            string err = string.Empty;
            // All walls are written in one transaction. A failure on one wall adds its id and the
            // exception message to the returned text, and the loop moves on.
            Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(doc, "Дублирование");
            transaction.Start();
            foreach (Autodesk.Revit.DB.Element item in walls)
            {
                try
                {
                    string value = string.Empty;

                    // Учет типа анализируемого и данных в АВС 1-го типа
                    foreach (string str in mass)
                    {
                        if (string.IsNullOrEmpty(str))
                        {
                            continue;
                        }
                        string newStr = str;
                        string newStrMod = string.Empty;
                        // For a piece holding "*#id#", the id text must parse to an existing
                        // element, keep more than three digits through Class1.Only_Digital, and
                        // contain no '.' or '!'. Otherwise the piece is kept unchanged.
                        int indexnachStr = newStr.IndexOf("*#");
                        int indexkonStr = newStr.IndexOf('#', indexnachStr + 2);
                        if (indexnachStr != -1 && indexkonStr != -1)
                        {                            
                            string idStr = newStr.Substring(indexnachStr + 2, indexkonStr - indexnachStr - 2);
                            string digital = Class1.Only_Digital(idStr);
                            Autodesk.Revit.DB.ElementId idType = int.TryParse(digital, out int idNumber) ? doc.GetElement(new Autodesk.Revit.DB.ElementId(idNumber))?.GetTypeId() : null;
                            if (idType != null && digital.Length > 3 && !(idStr.Contains('.')) && !(idStr.Contains('!')))
                            {
                                // If the referenced element's type equals the target wall's type,
                                // the id is replaced by the wall's id. Otherwise a member of the
                                // target wall with that type supplies it, the last matching member
                                // winning. Example: "A*#1234#B" on wall 5678 becomes "A*#5678#B".
                                // With no matching member, the piece is dropped. Replace changes
                                // every occurrence of the id text.
                                if ((idType.Equals(item.GetTypeId())))
                                {
                                    newStrMod = newStr.Replace(idStr, item.Id.ToString());
                                }
                                else
                                {
                                    foreach (Autodesk.Revit.DB.ElementId memberId in ((Autodesk.Revit.DB.Wall)item).GetStackedWallMemberIds())
                                    {
                                        if (doc.GetElement(memberId).GetTypeId() == idType)
                                        {
                                            newStrMod = newStr.Replace(idStr, memberId.ToString());
                                        }
                                    }
                                }
                            }
                            else
                            {
                                newStrMod = newStr;
                            }
                        }
                        else
                        {
                            // A piece without an id marker gets the target wall's id inserted at
                            // every "*@", which becomes "*#5678#@".
                            newStrMod = newStr.Replace("*@", "*#" + item.Id.ToString() + "#@");
                        }
                        if (!string.IsNullOrEmpty(newStrMod))
                        {
                            value = value + "?" + newStrMod;
                        }

                    }
                    // Only walls for which StoreSOLMEREN returns true are reported back in
                    // elemCopy.
                    if (ds.StoreSOLMEREN(item, value))
                    {
                        elemCopy.Add(item.Id);
                    }
                }
                catch (Exception ex)
                {
                    err += "\nНе установлено свойство для элемента= " + item.Id.ToString() + ex.Message;
                    continue;
                }
            }
            transaction.Commit();
            // The returned text is empty when every wall was processed without an exception.
            return err;
        }

    }
}
