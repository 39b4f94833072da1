/*
 * Static helpers that build and fill WinForms controls with a shared flat look and DPI-scaled
 * default sizes. Each scaled size goes through MainForm.Instance, so these helpers need the main
 * form to exist. Overloads that leave out width or height supply defaults (300 by 20 for inputs,
 * 100 by 30 for buttons, before scaling) and then call the fullest overload. Other helpers show a
 * form owned by the main window, resize it to stay on screen, and wrap the print and folder
 * dialogs.
 */
using Ookii.Dialogs.WinForms;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms
{
    using Norlania.GUI;

    internal static class GuiMethods
    {
        /// <summary>
        /// Replaces the items with the ids of active employees. Sorted is set so the combo box
        /// keeps them in order, and BeginUpdate/EndUpdate avoid a repaint per item.
        /// </summary>
        public static void FillComboBoxWithEmployees(ComboBox comboBox)
        {
            comboBox.BeginUpdate();
            comboBox.Sorted = true;
            comboBox.Items.Clear();
            EmployeeList employees = new EmployeeList();
            employees.ReadActiveEmployees();
            foreach (var employee in employees)
            {
                comboBox.Items.Add(employee.Id);
            }
            comboBox.EndUpdate();
        }

        /// <summary>
        /// Appends the file names matching searchPattern without clearing existing items. Any null
        /// argument throws. A missing directory shows a message and adds nothing. Other IO errors
        /// propagate.
        /// </summary>
        public static void FillComboBoxWithFiles(ComboBox comboBox, String directory, String searchPattern)
        {
            if (comboBox == null || directory == null || searchPattern == null)
            {
                throw new ArgumentNullException();
            }
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                // Files are read before BeginUpdate, so a throw here never leaves the combo box
                // with updating suspended.
                FileInfo[] fileInfos = directoryInfo.GetFiles(searchPattern);
                comboBox.BeginUpdate();
                foreach (FileInfo file in fileInfos)
                {
                    comboBox.Items.Add(file.Name);
                }
                comboBox.EndUpdate();
            }
            catch (DirectoryNotFoundException)
            {
                MessageBox.Show("Kan directory '" + directory + "' niet vinden.");
            }
        }

        /// <summary>
        /// Starts with the default country's short code as the text, then offers every country's
        /// short code in order of that code.
        /// </summary>
        public static void FillChoiseBoxWithCountries(ChoiceTextBox choiceTextBox)
        {
            choiceTextBox.Text = CountryLogic.DefaultCountry.Short;
            foreach (var country in CountryLogic.GetAllCountries().Values.OrderBy(country => country.Short))
            {
                choiceTextBox.AddChoice(country.Short);
            }           
        }

        /// <summary>
        /// Fixed list of choices, offered in the order they are added.
        /// </summary>
        public static void FillChoiseBoxWithTowns(ChoiceTextBox choiceTextBox)
        {

            choiceTextBox.AddChoice("Almere Stad");
            choiceTextBox.AddChoice("Amersfoort");
            choiceTextBox.AddChoice("Amsterdam");
            choiceTextBox.AddChoice("Apeldoorn");
            choiceTextBox.AddChoice("Arnhem");
            choiceTextBox.AddChoice("Breda");
            choiceTextBox.AddChoice("Den Haag");
            choiceTextBox.AddChoice("Dordrecht");
            choiceTextBox.AddChoice("Eindhoven");
            choiceTextBox.AddChoice("Enschede");
            choiceTextBox.AddChoice("Groningen");
            choiceTextBox.AddChoice("Haarlem");
            choiceTextBox.AddChoice("'s-Hertogenbosch");
            choiceTextBox.AddChoice("Leiden");
            choiceTextBox.AddChoice("Maastricht");
            choiceTextBox.AddChoice("Nijmegen");
            choiceTextBox.AddChoice("Rotterdam");
            choiceTextBox.AddChoice("Tilburg");
            choiceTextBox.AddChoice("Utrecht");
            choiceTextBox.AddChoice("Zoetermeer");
            choiceTextBox.AddChoice("Zwolle");
        }

        /// <summary>
        /// Measures the rendered text rather than using link.Right, so the result follows the
        /// visible text plus a scaled 15-pixel gap. Example: Left 10 and text 80 wide, where
        /// DpiAwareX(15) is 15, gives 105.
        /// </summary>
        public static int GetLinkLabelRight(LinkLabel link)
        {
            return link.Left + TextRenderer.MeasureText(link.Text, link.Font).Width + DpiAwareX(15);
        }

        public static RadioButton CreateRadioButton(string text)
        {
            int width = DpiAwareX(300);
            int height = DpiAwareY(20);
            return CreateRadioButton(text, 0, 0, width, height);
        }

        public static RadioButton CreateRadioButton(string text, int left, int top)
        {
            int width = DpiAwareX(300);
            int height = DpiAwareY(20);
            return CreateRadioButton(text, left, top, width, height);
        }

        public static RadioButton CreateRadioButton(string text, int left, int top, int width)
        {
            int height = DpiAwareY(20);
            return CreateRadioButton(text, left, top, width, height);
        }

        public static RadioButton CreateRadioButton(string text, int left, int top, int width, int height)
        {
            RadioButton button = new RadioButton
            {
                Text = text,
                FlatStyle = FlatStyle.Flat,
                Left = left,
                Top = top,
                Width = width,
                Height = height
            };
            return button;
        }

        /// <summary>
        /// A width or height of zero or less, including the -1 defaults, is replaced by the scaled
        /// default of 300 or 20.
        /// </summary>
        public static CheckBox CreateCheckBox(string text, int left, int top, int width = -1, int height = -1)
        {
            if (width <= 0) width = DpiAwareX(300);
            if (height <= 0) height = DpiAwareY(20);

            CheckBox button = new CheckBox
            {
                Text = text,
                FlatStyle = FlatStyle.Flat,
                Left = left,
                Top = top,
                Width = width,
                Height = height
            };
            return button;
        }


        /// <summary>
        /// AutoSize lets the label size itself to its text, so no width or height is taken.
        /// </summary>
        public static Label CreateLabel(string text, int left = 0, int top = 0)
        {
            Label label = new Label()
            {
                Top = top,
                Left = left,
                Text = text,
                AutoSize = true,
            };
            return label;
        }

        public static FlatTextBox CreateTextBox(int left, int top, int width, int height)
        {
            FlatTextBox textBox = new FlatTextBox
            {
                Top = top,
                Left = left,
                Width = width,
                Height = height
            };
            return textBox;
        }

        public static FlatTextBox CreateTextBox(int left, int top, int width)
        {
            int height = DpiAwareY(20);
            return CreateTextBox(left, top, width, height);
        }

        /// <summary>
        /// Defaults chain through the overloads: width 300 scaled here, then height 20 scaled, then
        /// the full overload.
        /// </summary>
        public static FlatTextBox CreateTextBox(int left = 0, int top = 0)
        {
            int width = DpiAwareX(300);
            return CreateTextBox(left, top, width);
        }

        public static ChoiceTextBox CreateChoiceBox(int left, int top, int width)
        {
            ChoiceTextBox choiceTextBox = new ChoiceTextBox
            {
                Height = DpiAwareY(20),
                Top = top,
                Left = left,
                Width = width
            };
            return choiceTextBox;
        }

        public static ChoiceTextBox CreateChoiceBox(int left, int top)
        {
            int width = DpiAwareX(300);
            return CreateChoiceBox(left, top, width);
        }

        public static Button CreateButton(string text, int left, int top)
        {
            int width = DpiAwareX(100);
            return CreateButton(text, left, top, width);
        }

        /// <summary>
        /// Compact variant: 6.5-point text in the current font family, no padding, scaled height
        /// 30, and no orange background.
        /// </summary>
        public static Button CreateSmallButton(string text, int left, int top, int width)
        {
            Button b = new Button {
                Text = text, TextAlign = ContentAlignment.MiddleLeft
            };
            b.Font = new Font(b.Font.FontFamily, 6.5f);
            b.Top = top;
            b.Left = left;
            b.Width = width;
            b.Height = DpiAwareY(30);
            b.FlatStyle = FlatStyle.Flat;
            b.Padding = new Padding(0);
            return b;
        }

        /// <summary>
        /// The leading space keeps left-aligned text off the button's edge.
        /// </summary>
        public static Button CreateButton(string text, int left, int top, int width)
        {
            Button button = new Button
            {
                Text = " " + text,
                TextAlign = ContentAlignment.MiddleLeft,
                BackColor = NorlaniaColors.NeutralOrange,
                Top = top,
                Left = left,
                Width = width,
                Height = DpiAwareY(30),
                FlatStyle = FlatStyle.Flat,
            };
            return button;
        }

        public static Button CreateButton(string text, int left, int top, Image image)
        {
            int width = DpiAwareX(100);
            return CreateButton(text, left, top, width, image);
        }

        /// <summary>
        /// Builds the plain orange button first, then puts the image to the left of the text.
        /// </summary>
        public static Button CreateButton(string text, int left, int top, int width, Image image)
        {
            Button button = CreateButton(text, left, top, width);
            button.Image = image;
            button.TextImageRelation = TextImageRelation.ImageBeforeText;
            button.TextAlign = ContentAlignment.MiddleLeft;
            button.ImageAlign = ContentAlignment.MiddleLeft;
            button.FlatStyle = FlatStyle.Flat;
            return button;
        }

        /// <summary>
        /// Null or disposed forms are ignored. With a live main form, the form is shown as owned by
        /// it, and its owner is activated when it closes so focus returns to the main window.
        /// UriosForm instances are then resized to stay on screen.
        /// </summary>
        public static void ShowForm(Form form)
        {
            if (form == null || form.IsDisposed) { return; }

            Form mainForm = MainForm.Instance;
            if (mainForm == null || mainForm.IsDisposed)
            {
                form.Show();
            }
            else
            { 
                form.Show(mainForm);
                form.FormClosed += (sender, e) =>
                {
                    (sender as Form)?.Owner?.Activate();
                };
            }

            if (form is UriosForm norlaniaForm)
            {
                norlaniaForm.ResizeToStayOnScreen(true);
            }
        }

        /// <summary>
        /// printerSettings is assigned whatever the result; the return value is true only for OK.
        /// Current page, selection and page ranges are turned off.
        /// </summary>
        public static bool ShowPrinterDialog(out PrinterSettings printerSettings)
        {
            PrintDialog dlg = new PrintDialog
            {
                AllowCurrentPage = false, AllowSelection = false, AllowSomePages = false, UseEXDialog = true
            };
            DialogResult result =  dlg.ShowDialog();
            printerSettings = dlg.PrinterSettings;
            return result == DialogResult.OK;
        }   

        /// <summary>
        /// Both scaling helpers delegate to MainForm.Instance, so they require it to be non-null.
        /// </summary>
        public static int DpiAwareX(int x)
        {
            return MainForm.Instance.DpiAwareX(x);
        }

        public static int DpiAwareY(int y)
        {
            return MainForm.Instance.DpiAwareY(y);
        }

        /// <summary>
        /// Adds a group at the given top with a scaled 5-pixel margin on both sides, anchored so it
        /// widens with the parent. Example: parent client width 400 and Left 5 give width 390.
        /// </summary>
        public static NorlaniaControlBox CreateGroup(string caption, int top, NorlaniaScrollablePanel parent)
        {
            var groupBox = new NorlaniaControlBox
            {
                Caption = caption,
                Top = top,
                Left = DpiAwareX(5)
            };
            groupBox.Width = parent.ClientSize.Width - 2*groupBox.Left;
            groupBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            parent.AddControl(groupBox);
            return groupBox;
        }

        /// <summary>
        /// Opens at the text box's path when it holds non-blank text. On OK, writes the chosen path
        /// to the box (if any) and returns it. On any other result, returns null and leaves the box
        /// unchanged. A null owner shows the dialog unowned.
        /// </summary>
        public static String SelectFolder(FlatTextBox textBox, IWin32Window owner)
        {
            VistaFolderBrowserDialog vistaFolderBrowserDialog = new VistaFolderBrowserDialog();
            if (!String.IsNullOrWhiteSpace(textBox?.Text))
            {
                vistaFolderBrowserDialog.SelectedPath = textBox.Text;
            }
            DialogResult dlgResult = (owner == null) ? vistaFolderBrowserDialog.ShowDialog() : vistaFolderBrowserDialog.ShowDialog(owner);
            if (dlgResult == DialogResult.OK && textBox != null)
            {
                textBox.Text = vistaFolderBrowserDialog.SelectedPath;
            }
            if (dlgResult != DialogResult.OK)
            {
                return null;
            }
            return vistaFolderBrowserDialog.SelectedPath;
        }
    }
}
