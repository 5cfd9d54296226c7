/*
 * Loads an Intel HEX file into a list of words, shows them in hex, and sends them to a programmer
 * on a serial port or reads the words back. Each button builds a new BurnManager from the port and
 * PIC boxes at the moment of the click, so edits to either box take effect on the next click.
 * binValues is shared state: OpenHex fills it and both burn buttons read it. Every action goes
 * through Run, which shows any exception's message in a box instead of letting it end the program.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;

namespace ArduinoPic
{
    class MainForm : Form
    {
        ComboBox portBox = new ComboBox();
        TextBox picBox = new TextBox();
        TextBox wordsBox = new TextBox();
        Button burnButton, burn1Button;
        /// <summary>
        /// Stays null until a HEX load succeeds, which is why the burn buttons start disabled.
        /// </summary>
        List<uint> binValues;

        public MainForm()
        {
            Text = "ArduinoPic";
            ClientSize = new Size(560, 400);
            // The port list is filled once here; the combo box is editable, so portBox.Text can
            // also be a typed name.
            portBox.Items.AddRange(SerialPort.GetPortNames());
            portBox.SetBounds(50, 10, 200, 24);
            picBox.SetBounds(300, 10, 120, 24);
            wordsBox.SetBounds(10, 80, 540, 310);
            wordsBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            wordsBox.Multiline = true;
            wordsBox.ReadOnly = true;
            wordsBox.ScrollBars = ScrollBars.Vertical;
            wordsBox.Font = new Font(FontFamily.GenericMonospace, 10);
            Controls.AddRange(new Control[] { portBox, picBox, wordsBox,
                new Label { Text = "Port:", Bounds = new Rectangle(10, 14, 40, 20) },
                new Label { Text = "PIC:", Bounds = new Rectangle(265, 14, 35, 20) } });

            AddButton("Open HEX...", 10, OpenHex);
            burnButton = AddButton("Burn", 140, delegate { Run(delegate {
                new BurnManager(portBox.Text, picBox.Text).Burn(binValues);
                MessageBox.Show("Burn done.");
            }); });
            burn1Button = AddButton("Burn 8-word blocks", 270, delegate { Run(delegate {
                new BurnManager(portBox.Text, picBox.Text).Burn1(binValues);
                MessageBox.Show("Burn done.");
            }); });
            AddButton("Read", 400, delegate { Run(delegate {
                ShowWords(new BurnManager(portBox.Text, picBox.Text).Read());
            }); });
            burnButton.Enabled = burn1Button.Enabled = false;
        }

        /// <summary>
        /// All buttons sit on one row at y 44; with x steps of 130 and width 120, neighbours keep a
        /// 10-pixel gap.
        /// </summary>
        Button AddButton(String text, int x, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.SetBounds(x, 44, 120, 28);
            button.Click += click;
            Controls.Add(button);
            return button;
        }

        void OpenHex(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "HEX files (*.hex)|*.hex|All files (*.*)|*.*";
            if (dialog.ShowDialog() != DialogResult.OK) return;
            // If LoadHex throws, the assignment and enabling are skipped, so binValues and the
            // button state from any earlier load remain.
            Run(delegate {
                binValues = new HexLoader().LoadHex(dialog.FileName);
                ShowWords(binValues);
                burnButton.Enabled = burn1Button.Enabled = true;
            });
        }

        /// <summary>
        /// Each word prints as at least four uppercase hex digits, eight per line; for example 13
        /// words give one full line, then five words ending in a space with no final line break.
        /// </summary>
        void ShowWords(List<uint> words)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < words.Count; i++) {
                sb.Append(words[i].ToString("X4")).Append(i % 8 == 7 ? "\r\n" : " ");
            }
            wordsBox.Text = sb.ToString();
        }

        /// <summary>
        /// The job runs on the UI thread, so the window does not respond until a burn or read
        /// returns.
        /// </summary>
        void Run(Action job)
        {
            try {
                job();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
