/*
 * Shows two or three clients side by side, one read-only column each, with an editable result
 * column that is pre-filled where the values agree or only one of two is present. Arrow buttons
 * copy a field from a client column into the result, and cross buttons clear a result field. On OK
 * the result values are written into Client1, and the other clients' memos are appended to its
 * memo. Then, inside one database transaction, Client1 is saved and the other clients are merged
 * into it by id and deleted. Client1 and Client2 must be set before the form first paints; Client3
 * is optional and widens the form by one column.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using Norlania.Library.Converters;
using ZenvaVex.Properties;
using UriosCommon.BusinessLayer.Entities;
using Control = System.Windows.Forms.Control;

namespace ZenvaVex.Forms.ClientGui
{
    internal class MergeClientForm : UriosForm
    {
        /// <summary>
        /// X offsets of the label column and of up to four value columns; the client at index i
        /// lands in column i + 1 and the result in column _colResult.
        /// </summary>
        private readonly int[] _controlLeft;
        private readonly int _rowHeight;
        private readonly int _textBoxWidth;
        /// <summary>
        /// Result text boxes indexed by the row constants 1 to 14; index 0 and the slots above 14
        /// stay null.
        /// </summary>
        private Control[] _controlResult = new Control[20];
        /// <summary>
        /// Index 0 is the record that survives the merge; indexes 1 and 2 are merged into it and
        /// deleted.
        /// </summary>
        private Client[] _clients = new Client[3];
        /// <summary>
        /// Column of the result boxes: 3 with two clients, 4 with three.
        /// </summary>
        private int _colResult = 3;

        /// <summary>
        /// Row indexes shared by the layout (row times _rowHeight), the value table and
        /// _controlResult; row 0 is the header.
        /// </summary>
        private const int _rowNumber = 1;
        private const int _rowCompanyName = 2;
        private const int _rowCompanyPrefix = 3;
        private const int _rowSurname = 4;
        private const int _rowSurnamePrefix = 5;
        private const int _rowInitials = 6;
        private const int _rowFirstName = 7;
        private const int _rowBirthDate = 8;
        private const int _rowSocialSecurityNumber = 9;
        private const int _rowStreet = 10;
        private const int _rowHouseNumber = 11;
        private const int _rowPostalCode = 12;
        private const int _rowCity = 13;
        private const int _rowCountry = 14;

        /// <summary>
        /// Collects the result boxes in row order.
        /// </summary>
        private EnterControlList _returnKeyList = new EnterControlList();



        public MergeClientForm() : base()
        {
            // Scaled offsets 0, 100, 300, 500 and 700 for the label column and columns 1 to 4.
            _controlLeft = new int[] { 0, _x100, _x300, DpiAwareX(500), DpiAwareX(700) };
            _rowHeight = _y25;
            _textBoxWidth = DpiAwareX(170);
            Width = DpiAwareX(725);
            Height = DpiAwareY(450);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Runs on every paint, but InitializeControls returns at once after its first run, so
            // the controls are built once, from the clients set by then.
            InitializeControls();
        }

        /// <summary>
        /// The three client properties wrap slots 0 to 2 of _clients; they must be set before the
        /// first paint, because the layout reads them only once.
        /// </summary>
        public Client Client1
        {
            get
            {
                return _clients[0];
            }
            set
            {
                _clients[0] = value;
            }
        }

        public Client Client2
        {
            get
            {
                return _clients[1];
            }
            set
            {
                _clients[1] = value;
            }
        }

        public Client Client3
        {
            get
            {
                return _clients[2];
            }
            set
            {
                _clients[2] = value;
            }
        }


        // Create Controls
        private void InitializeControls()
        {
            if (_initialized)
            {
                return;
            }

            // Header row
            AddBoldText("Eigenschappen", 0, 0);
            AddBoldText("Relatie 1", 1, 0);
            AddBoldText("Relatie 2", 2, 0);
            // A third client adds a column and widens the form from 725 to 925 scaled units.
            if (_clients[2] != null)
            {
                AddBoldText("Relatie 3", 3, 0);
                _colResult = 4;
                Width = DpiAwareX(925);
            }
            else
            {
                _colResult = 3;
            }
            AddBoldText("Resultaat", _colResult, 0);

            // value[row][client] holds each client's field for that row; rows without a constant
            // and the slots of an absent client stay null, which leaves the matching box empty.
            object[][] value = new object[_controlResult.Length][];
            for (int i = 0; i < _controlResult.Length; i++)
            {
                value[i] = new object[_clients.Length];
            }

            for (int i = 0; i < _clients.Length; i++)
            {
                if (_clients[i] != null)
                {
                    value[_rowNumber][i] = _clients[i].Number;
                    value[_rowCompanyName][i] = _clients[i].CompanyName;
                    value[_rowCompanyPrefix][i] = _clients[i].CompanyPrefix;
                    value[_rowSurname][i] = _clients[i].Surname;
                    value[_rowSurnamePrefix][i] = _clients[i].LastNamePrefix;
                    value[_rowInitials][i] = _clients[i].Initials;
                    value[_rowFirstName][i] = _clients[i].FirstName;
                    value[_rowBirthDate][i] = _clients[i].BirthDate;
                    value[_rowSocialSecurityNumber][i] = _clients[i].SocialSecurityNumber;
                    value[_rowStreet][i] = _clients[i].StreetName;
                    value[_rowHouseNumber][i] = _clients[i].StreetNumber;
                    value[_rowPostalCode][i] = _clients[i].PostalCode;
                    value[_rowCity][i] = _clients[i].City;
                    value[_rowCountry][i] = _clients[i].Country;
                }
            }

            // Beschikbare teksten
            AddTextBoxRow(FlatTextBoxType.String, "Nummer", value[_rowNumber], _rowNumber);
            AddTextBoxRow(FlatTextBoxType.String, "Bedrijfsnaam", value[_rowCompanyName], _rowCompanyName);
            AddTextBoxRow(FlatTextBoxType.String, "Voorvoegsel", value[_rowCompanyPrefix], _rowCompanyPrefix);
            AddTextBoxRow(FlatTextBoxType.String, "Achternaam", value[_rowSurname], _rowSurname);
            AddTextBoxRow(FlatTextBoxType.String, "Tussenvoegsel", value[_rowSurnamePrefix], _rowSurnamePrefix);
            AddTextBoxRow(FlatTextBoxType.String, "Initialen", value[_rowInitials], _rowInitials);
            AddTextBoxRow(FlatTextBoxType.String, "Voornamen", value[_rowFirstName], _rowFirstName);
            AddTextBoxRow(FlatTextBoxType.Date, "Geboortedatum", value[_rowBirthDate], _rowBirthDate);
            AddTextBoxRow(FlatTextBoxType.String, "Sofinr. / BSN", value[_rowSocialSecurityNumber], _rowSocialSecurityNumber);
            AddTextBoxRow(FlatTextBoxType.String, "Straat", value[_rowStreet], _rowStreet);
            AddTextBoxRow(FlatTextBoxType.String, "Huisnummer", value[_rowHouseNumber], _rowHouseNumber);
            AddTextBoxRow(FlatTextBoxType.String, "Postcode", value[_rowPostalCode], _rowPostalCode);
            AddTextBoxRow(FlatTextBoxType.String, "Stad", value[_rowCity], _rowCity);
            AddTextBoxRow(FlatTextBoxType.String, "Land", value[_rowCountry], _rowCountry);

            // Buttons
            OkButton okButton = new OkButton();
            CancelButton cancelButton = new CancelButton();
            // The buttons sit on row 15, just below the last field row.
            okButton.Top = _rowHeight * 15;
            // OK is right-aligned to the result column's offset, 700 or 900 scaled, and Cancel
            // sits 5 pixels to its left.
            okButton.Left = (_clients[2] == null ? DpiAwareX(700) : DpiAwareX(900)) - okButton.Width;
            okButton.Click += OnOkClick;
            cancelButton.Top = okButton.Top;
            cancelButton.Left = okButton.Left - cancelButton.Width - 5;
            cancelButton.Click += OnCancelClick;
            Controls.Add(okButton);
            Controls.Add(cancelButton);

            _initialized = true;
        }


        private void OnOkClick(object sender, EventArgs e)
        {
            // If no transaction can be opened, the user is told and nothing is written.
            if (((DataCommandFactoryBase)DataCommandFactory.Instance).BeginTransaction() == null)
            {
                MessageBox.Show("Urios kan nu geen database transactie openen. Probeer het nogmaals.");
                return;
            }

            bool commit = false;
            try
            {
                // Client1 takes every result value, blank ones included, so clearing a result
                // clears that field on the merged client.
                _clients[0].Number = _controlResult[_rowNumber].Text;
                _clients[0].CompanyName = _controlResult[_rowCompanyName].Text;
                _clients[0].CompanyPrefix = _controlResult[_rowCompanyPrefix].Text;
                _clients[0].Surname = _controlResult[_rowSurname].Text;
                _clients[0].LastNamePrefix = _controlResult[_rowSurnamePrefix].Text;
                _clients[0].Initials = _controlResult[_rowInitials].Text;
                _clients[0].FirstName = _controlResult[_rowFirstName].Text;
                _clients[0].BirthDate = ((FlatTextBox)_controlResult[_rowBirthDate]).DateValue;
                _clients[0].SocialSecurityNumber = _controlResult[_rowSocialSecurityNumber].Text;
                _clients[0].StreetName = _controlResult[_rowStreet].Text;
                _clients[0].StreetNumber = _controlResult[_rowHouseNumber].Text;
                _clients[0].PostalCode = _controlResult[_rowPostalCode].Text;
                _clients[0].City = _controlResult[_rowCity].Text;
                _clients[0].Country = _controlResult[_rowCountry].Text;

                // Memos are not shown in the grid; a non-empty memo of Client2 or Client3 is
                // appended to Client1's memo on a new line.
                if (_clients[1] != null && !string.IsNullOrEmpty(_clients[1].Memo))
                {
                    _clients[0].Memo += Environment.NewLine + _clients[1].Memo;
                }
                if (_clients[2] != null && !string.IsNullOrEmpty(_clients[2].Memo))
                {
                    _clients[0].Memo += Environment.NewLine + _clients[2].Memo;
                }

                // Client1 is saved first, then each other client is merged into it by id before
                // that client is deleted.
                _clients[0].Save();

                _clients[0].Merge(_clients[1].Id);
                _clients[1].Delete();

                if (_clients[2] != null)
                {
                    _clients[0].Merge(_clients[2].Id);
                    _clients[2].Delete();
                }

                ((DataCommandFactoryBase)DataCommandFactory.Instance).CommitTransaction();
                commit = true;
                this.Close();
            }
            catch
            {
                ((DataCommandFactoryBase)DataCommandFactory.Instance).RollbackTransaction();
                commit = true;
                // After the rollback the exception is rethrown to the caller.
                throw;
            }
            finally
            {
                // A false commit rolls the transaction back; a true one calls
                // RemoveContactDuplicates on Client1.
                if (!commit)
                {
                    ((DataCommandFactoryBase)DataCommandFactory.Instance).RollbackTransaction();
                }
                else
                {
                    _clients[0].RemoveContactDuplicates();
                }
            }
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            this.Close();
        }


        // Methods of creating controls
        private void AddBoldText(string text, int col, int row)
        {
            Label label = new Label();
            label.Text = text;
            label.Font = new Font(this.Font, FontStyle.Bold);
            label.Left = _controlLeft[col];
            label.Top = row * _rowHeight;

            Controls.Add(label);
        }

        /// <summary>
        /// Builds one row: a caption, one read-only box with an arrow button per client, and the
        /// editable result box with a cross button. Each client box holds its row number in Tag and
        /// each button holds its box, so the click handlers can trace a button back to the result
        /// box in _controlResult.
        /// </summary>
        private void AddTextBoxRow(FlatTextBoxType type, string text, object[] value, int row)
        {
            // Veldnaam
            Label label = new Label();
            label.Text = text;
            label.Left = _controlLeft[0];
            label.Top = row * _rowHeight;
            Controls.Add(label);

            // Waarde 1
            FlatTextBox textBox1 = new FlatTextBox();
            textBox1.Left = _controlLeft[1];
            textBox1.Width = _textBoxWidth;
            textBox1.Top = row * _rowHeight;
            textBox1.ReadOnly = true;
            textBox1.Tag = row;
            textBox1.Type = type;
            textBox1.Value = value[0];
            Controls.Add(textBox1);

            Button button1 = CreateArrowRightButton();
            button1.Left = textBox1.Right;
            button1.Top = row * _rowHeight;
            button1.Tag = textBox1;
            button1.Click += OnValueButtonClick;
            Controls.Add(button1);

            // Waarde 2
            FlatTextBox textBox2 = new FlatTextBox();
            textBox2.Left = _controlLeft[2];
            textBox2.Width = _textBoxWidth;
            textBox2.Top = row * _rowHeight;
            textBox2.Tag = row;
            textBox2.ReadOnly = true;
            textBox2.Type = type;
            textBox2.Value = value[1];
            Controls.Add(textBox2);

            Button button2 = CreateArrowRightButton();
            button2.Left = textBox2.Right;
            button2.Top = row * _rowHeight;
            button2.Tag = textBox2;
            button2.Click += OnValueButtonClick;
            Controls.Add(button2);

            // Waarde 3
            if (_clients[2] != null)
            {
                FlatTextBox textBox3 = new FlatTextBox();
                textBox3.Left = _controlLeft[3];
                textBox3.Width = _textBoxWidth;
                textBox3.Top = row * _rowHeight;
                textBox3.Tag = row;
                textBox3.ReadOnly = true;
                textBox3.Type = type;
                textBox3.Value = value[2];
                Controls.Add(textBox3);

                Button button3 = CreateArrowRightButton();
                button3.Left = textBox3.Right;
                button3.Top = row * _rowHeight;
                button3.Tag = textBox3;
                button3.Click += OnValueButtonClick;
                Controls.Add(button3);
            }

            // Result
            FlatTextBox textBoxResult = new FlatTextBox();
            textBoxResult.Left = _controlLeft[_colResult];
            textBoxResult.Width = _textBoxWidth;
            textBoxResult.Top = row * _rowHeight;
            textBoxResult.Type = type;
            // Pre-fill: equal non-null values of clients 1 and 2 win. With two clients a missing
            // value (null, empty or DateUnknown) on one side takes the other side, e.g. null and
            // "X" gives "X", and two different filled values leave the result blank. With three
            // clients the only other rule is equal values in clients 2 and 3.
            if ((value[0] != null) && (value[1] != null) && value[0].Equals(value[1]))
            {
                textBoxResult.Value = value[0];
            }
            else if (_clients[2] == null)
            {
                if ((value[0] == null) || value[0].Equals(string.Empty) || value[0].Equals(NorlaniaTypeConverter.DateUnknown))
                {
                    textBoxResult.Value = value[1];
                }
                else if ((value[1] == null) || value[1].Equals(string.Empty) || value[1].Equals(NorlaniaTypeConverter.DateUnknown))
                {
                    textBoxResult.Value = value[0];
                }
            }
            else if ((value[1] != null) && (value[2] != null) && value[1].Equals(value[2]))
            {
                textBoxResult.Value = value[1];
            }
            _controlResult[row] = textBoxResult;
            Controls.Add(textBoxResult);
            _returnKeyList.Add(textBoxResult);

            Button buttonX = CreateCrossButton();
            buttonX.Left = textBoxResult.Right;
            buttonX.Top = row * _rowHeight;
            buttonX.Tag = textBoxResult;
            buttonX.Click += OnClearResultClick;
            Controls.Add(buttonX);
        }


        // Click on arrow
        private void OnValueButtonClick(object sender, EventArgs e)
        {
            // Follows the button's Tag to the source box and the box's Tag row to the result box,
            // and stops without a change if any link in that chain is missing.
            if (sender == null)
            {
                return;
            }

            Button button = sender as Button;
            if ((button == null) || (button.Tag == null))
            {
                return;
            }

            Control textBox = button.Tag as Control;
            if ((textBox == null) || (textBox.Tag == null))
            {
                return;
            }

            FlatTextBox sourceTextBox = textBox as FlatTextBox;
            if (sourceTextBox != null)
            {
                FlatTextBox resultTextBox = _controlResult[(int)sourceTextBox.Tag] as FlatTextBox;
                if (resultTextBox == null)
                {
                    return;
                }

                // Values are copied through the typed property, so source and result must share a
                // type; otherwise an InvalidCastException is thrown.
                if (sourceTextBox.Type != resultTextBox.Type)
                {
                    throw new InvalidCastException("Source and result text box are not of the same type.");
                }

                // Date, integer and decimal types copy the typed value; String and any other type
                // copy the text.
                switch (sourceTextBox.Type)
                {
                    case FlatTextBoxType.Date:
                        resultTextBox.DateValue = sourceTextBox.DateValue;
                        break;

                    case FlatTextBoxType.Integer:
                        resultTextBox.IntegerValue = sourceTextBox.IntegerValue;
                        break;

                    case FlatTextBoxType.Money:
                    case FlatTextBoxType.Percent:
                    case FlatTextBoxType.Hours:
                        resultTextBox.DecimalValue = sourceTextBox.DecimalValue;
                        break;

                    case FlatTextBoxType.String:
                        resultTextBox.Text = sourceTextBox.Text;
                        break;

                    default:
                        resultTextBox.Text = sourceTextBox.Text;
                        break;
                }
            }
        }

        private void OnClearResultClick(object sender, EventArgs e)
        {
            // Clears the result box held in the cross button's Tag; the client columns stay as
            // they are.
            if (sender == null)
            {
                return;
            }

            Button button = sender as Button;
            if ((button == null) || (button.Tag == null))
            {
                return;
            }

            Control control = button.Tag as Control;
            if (control == null)
            {
                return;
            }

            control.Text = string.Empty;
        }


        /// <summary>
        /// Arrow and cross buttons differ only in their image; size and padding come from
        /// CreateImageButton.
        /// </summary>
        private Button CreateArrowRightButton()
        {
            return CreateImageButton(Resources.arrow_right);
        }

        private Button CreateCrossButton()
        {
            return CreateImageButton(Resources.cross);
        }

        private Button CreateImageButton(Image image)
        {

            // 25 by 20 scaled units with zero padding and margin, placed right next to its text
            // box by the caller.
            return new Button()
            {
                Image = image,
                Width = DpiAwareX(25),
                Height = DpiAwareY(20),
                ImageAlign = ContentAlignment.MiddleCenter,
                Padding = new Padding(0),
                Margin = new Padding(0)
            };
        }
    }
}
