/*
 * Reads 14-byte frames from a serial port and shows them as digit, point and sign images plus text
 * flags. The buttons enforce a fixed order: choosing a port enables Verbinden, which opens the
 * port. Start aligns the stream to a frame boundary and starts a 50 ms DispatcherTimer. Each
 * Timer_Tick reads one frame into the shared buffer, which vc820 decodes in place, and setDisplay
 * redraws from it. Stop halts the timer and blanks the display, leaving the port open for Trennen
 * or another Start.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using System.IO.Ports;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VC_820_Test_WPF
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Maps a digit's text to its image path. " " and "-1", which GetNumber gives for an
        /// unmatched pattern such as a blank digit, hold the blank image.
        /// </summary>
        private static Hashtable ht = new Hashtable();

        private SerialPort port = new SerialPort();
        private DispatcherTimer timer;
        /// <summary>
        /// vc820 holds this same array after SetBuffer, so each Read into it changes what vc820's
        /// properties return.
        /// </summary>
        private byte[] buffer = new byte[14];
        private CVC820 vc820 = new CVC820();
        /// <summary>
        /// punkte[0] to [2] wrap imagePunkt2 to imagePunkt4, which setDisplay sets for Factor
        /// 0.001, 0.01 and 0.1.
        /// </summary>
        CSegment[] digits = new CSegment[4];
        CSegment[] punkte = new CSegment[3];
        CSegment[] minus = new CSegment[1];

        public MainWindow()
        {
            string[] nPortNamen = SerialPort.GetPortNames();

            InitializeComponent();

            timer = new DispatcherTimer();
            // At 2400 baud 8N1 a byte takes 10 bits, so 240 bytes a second and one frame about 58
            // ms. A tick therefore often finds fewer than 14 bytes. Ticks run on the UI thread, so
            // handlers set controls directly.
            timer.Interval = TimeSpan.FromMilliseconds(50);
            timer.Tick += Timer_Tick;

            digits[0] = new CSegment(imageDigit1);
            digits[1] = new CSegment(imageDigit2);
            digits[2] = new CSegment(imageDigit3);
            digits[3] = new CSegment(imageDigit4);

            punkte[0] = new CSegment(imagePunkt2);
            punkte[1] = new CSegment(imagePunkt3);
            punkte[2] = new CSegment(imagePunkt4);

            minus[0] = new CSegment(imageMinus);

            // ht is static and Hashtable.Add throws on an existing key, so this constructor can
            // run only once per process.
            ht.Add(" ", @"/Ressources/Ziffer V.jpg");
            ht.Add("-1", @"/Ressources/Ziffer V.jpg");
            ht.Add("0", @"/Ressources/Ziffer 0.jpg");
            ht.Add("1", @"/Ressources/Ziffer 1.jpg");
            ht.Add("2", @"/Ressources/Ziffer 2.jpg");
            ht.Add("3", @"/Ressources/Ziffer 3.jpg");
            ht.Add("4", @"/Ressources/Ziffer 4.jpg");
            ht.Add("5", @"/Ressources/Ziffer 5.jpg");
            ht.Add("6", @"/Ressources/Ziffer 6.jpg");
            ht.Add("7", @"/Ressources/Ziffer 7.jpg");
            ht.Add("8", @"/Ressources/Ziffer 8.jpg");
            ht.Add("9", @"/Ressources/Ziffer 9.jpg");

            textBoxACDC.Text = "";
            textBoxAuto.Text = "";
            textBoxHold.Text = "";
            textBoxUnit.Text = "";
            textBoxDaten.Text = "";

            // With every button disabled, only comboBoxPort_SelectionChanged can enable Verbinden.
            buttonVerbinden.IsEnabled = false;
            buttonTrennen.IsEnabled = false;
            buttonStart.IsEnabled = false;
            buttonStop.IsEnabled = false;
            comboBoxPort.ItemsSource = nPortNamen;
            comboBoxPort.SelectedIndex = 0;

        }

        private void comboBoxPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            buttonVerbinden.IsEnabled = true;
            buttonTrennen.IsEnabled = false;
            buttonStart.IsEnabled = false;
            buttonStop.IsEnabled = false;

        }
   
        private void buttonVerbinden_Click(object sender, RoutedEventArgs e)
        {
            port.DtrEnable = true;
            port.RtsEnable = false;
            port.PortName = comboBoxPort.SelectedItem.ToString();
            port.BaudRate = 2400;
            port.Parity = Parity.None;
            port.DataBits = 8;
            port.StopBits = StopBits.One;
            // Start's sync read gives up after this many milliseconds when no byte arrives.
            port.ReadTimeout = 2000;
            try
            {
                port.Open();

                // Buttons change only after Open succeeds; on failure the message shows and
                // Verbinden can be tried again.
                comboBoxPort.IsEnabled = false;
                buttonVerbinden.IsEnabled = false;
                buttonTrennen.IsEnabled = true;
                buttonStart.IsEnabled = true;
                buttonStop.IsEnabled = false;
           }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void buttonTrennen_Click(object sender, RoutedEventArgs e)
        {
            // Unless the port is open this does nothing, and the buttons keep their state.
            if ((port != null) && port.IsOpen)
            {
                port.Close();

                comboBoxPort.IsEnabled = true;
                buttonVerbinden.IsEnabled = true;
                buttonTrennen.IsEnabled = false;
                buttonStart.IsEnabled = false;
                buttonStop.IsEnabled = false;
            }
        }

        private void buttonStart_Click(object sender, RoutedEventArgs e)
        {

            try
            {

                byte[] cDummy = { 0x00, 0x00 };
                // 0xE8 has high nibble 0x0E, the value Timer_Tick expects in a frame's last byte.
                byte Referenz = 0xE8;

                // Drops what arrived before Start, then discards bytes until one equals Referenz
                // and consumes that byte too. Timer_Tick then takes 14-byte frames counting from
                // the next byte. A silent meter ends the wait with a TimeoutException.
                port.DiscardInBuffer();
                while (cDummy[0] != Referenz)
                {
                    port.Read(cDummy, 0, 1);
                }

                // Reached only after the sync byte is read, so a timeout leaves the timer off and
                // the buttons unchanged.
                timer.Start();

                comboBoxPort.IsEnabled = false;
                buttonVerbinden.IsEnabled = false;
                buttonTrennen.IsEnabled = false;
                buttonStart.IsEnabled = false;
                buttonStop.IsEnabled = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void buttonStop_Click(object sender, RoutedEventArgs e)
        {
            // The port stays open and keeps receiving; Start discards that backlog before syncing
            // again.
            timer.Stop();
            this.textBoxDaten.Text = "";

            comboBoxPort.IsEnabled = false;
            buttonVerbinden.IsEnabled = false;
            buttonTrennen.IsEnabled = true;
            buttonStart.IsEnabled = true;
            buttonStop.IsEnabled = false;

            textBoxACDC.Text = "";
            textBoxAuto.Text = "";
            textBoxHold.Text = "";
            textBoxUnit.Text = "";
            textBoxDaten.Text = "";

            // Shows the blank digit image that ht maps " " and "-1" to, and the images setDisplay
            // uses for no sign and no point.
            digits[0].imageSource(@"/Ressources/Ziffer V.jpg");
            digits[1].imageSource(@"/Ressources/Ziffer V.jpg");
            digits[2].imageSource(@"/Ressources/Ziffer V.jpg");
            digits[3].imageSource(@"/Ressources/Ziffer V.jpg");

            minus[0].imageSource(@"/Ressources/Minus 0.jpg");

            punkte[0].imageSource(@"/Ressources/Punkt 0.jpg");
            punkte[1].imageSource(@"/Ressources/Punkt 0.jpg");
            punkte[2].imageSource(@"/Ressources/Punkt 0.jpg");

        }

        private void Timer_Tick(object? sender, EventArgs? e)
        {
            // With fewer than 14 bytes waiting, the tick does nothing and tries again 50 ms later.
            if (port.BytesToRead >= 14)
            {
                // Each byte's high nibble is its place in the frame. After a short read or a lost
                // byte, skip the bytes on hand up to a frame's last byte (0x0E) and show nothing.
                if (port.Read(buffer, 0, 14) < 14 || (buffer[13] >> 4) != 0x0E)
                {
                    while (port.BytesToRead > 0 && (port.ReadByte() >> 4) != 0x0E)
                    {
                    }
                    return;
                }

                // Shows hyphen-separated hex pairs, for example bytes 0x1A and 0x2B as "1A-2B".
                textBoxDaten.Text = (BitConverter.ToString(buffer));

                // Both steps finish before the next tick's Read can overwrite buffer, because all
                // of them run on the UI thread.
                vc820.SetBuffer(buffer);
                setDisplay();
            }
        }

        private void setDisplay()
        {

            // When AC and DC are both set, the DC test runs last and "DC" is shown.
            textBoxACDC.Text = "";
            if (vc820.AC == true)
            {
                textBoxACDC.Text = "AC";
            }
            if (vc820.DC == true)
            {
                textBoxACDC.Text = "DC";
            }
            if (vc820.AUTO == true)
            {
                textBoxAuto.Text = "AUTO";
            }
            else
            {
                textBoxAuto.Text = "";
            }
            // Joins prefix and unit, so "m" and "V" give "mV"; either part can be empty.
            textBoxUnit.Text = vc820.Prefix + vc820.Unit;
            if (vc820.Hold == true)
            {
                textBoxHold.Text = "HOLD";
            }
            else
            {
                textBoxHold.Text = "";
            }

            if (vc820.Negativ == -1)
            {
                minus[0].imageSource(@"/Ressources/Minus 1.jpg");
            }
            else
            {
                minus[0].imageSource(@"/Ressources/Minus 0.jpg");
            }

            // Overload shows a fixed pattern with only the middle point set, and GetNumber is not
            // called.
            if (vc820.OverLoad == true)
            {
                digits[0].imageSource(@"/Ressources/Ziffer V.jpg");
                digits[1].imageSource(@"/Ressources/Ziffer 0.jpg");
                digits[2].imageSource(@"/Ressources/OL.jpg");
                digits[3].imageSource(@"/Ressources/Ziffer V.jpg");
                punkte[0].imageSource(@"/Ressources/Punkt 0.jpg");
                punkte[1].imageSource(@"/Ressources/Punkt 1.jpg");
                punkte[2].imageSource(@"/Ressources/Punkt 0.jpg");

            }
            else
            {
                // All points are reset first so that at most one is set. The == tests hold because
                // Factor returns exactly one of these literals or 1.
                punkte[0].imageSource(@"/Ressources/Punkt 0.jpg");
                punkte[1].imageSource(@"/Ressources/Punkt 0.jpg");
                punkte[2].imageSource(@"/Ressources/Punkt 0.jpg");

                if (vc820.Factor == 0.001)
                {
                    punkte[0].imageSource(@"/Ressources/Punkt 1.jpg");
                }
                if (vc820.Factor == 0.01)
                {
                    punkte[1].imageSource(@"/Ressources/Punkt 1.jpg");
                }
                if (vc820.Factor == 0.1)
                {
                    punkte[2].imageSource(@"/Ressources/Punkt 1.jpg");
                }

                // An exception here is swallowed, and any digits not yet updated keep the previous
                // frame's image.
                try
                {
                    // An unmatched digit gives -1, which ht maps to the blank image, so every
                    // digit is redrawn from this frame.
                    digits[0].imageSource(ht[vc820.GetNumber(1).ToString()]!.ToString());
                    digits[1].imageSource(ht[vc820.GetNumber(2).ToString()]!.ToString());
                    digits[2].imageSource(ht[vc820.GetNumber(3).ToString()]!.ToString());
                    digits[3].imageSource(ht[vc820.GetNumber(4).ToString()]!.ToString());
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
