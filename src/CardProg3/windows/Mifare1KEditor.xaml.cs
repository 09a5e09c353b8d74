/*
 * Drives a borderless WPF window that reads a 1K Mifare card sector by sector and writes edited
 * blocks or whole sectors back through a card reader. The constructor checks the dongle. With a
 * dongle present it restores the saved reader and language. Without one it stays in demo mode with
 * no reader. leerTarjeta opens the reader, fetches the card info and passes each of the 16 sectors
 * to leerSector, which stores the bytes and a read state in the mifare1KData control. Choosing a
 * sector copies that stored data into datosTemporales and estadoDatos, and MostrarDatosSector
 * renders them into the block editors and the text box. Both write handlers build the sector bytes
 * from the editors, send them to the reader, store them back in mifare1KData and redisplay them
 * through mifare1KData_RequestShowData.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CardLibrary;
using CardLibrary.GenericReaders;
using IxreTix.code;
using System.Globalization;
using System.Threading;
using System.Windows.Media.Effects;
using IxreTix.dongle;

namespace CardProg3.windows
{
    /// <summary>
    /// Interaction logic for Mifare1KEditor.xaml
    /// </summary>
    public partial class Mifare1KEditor : System.Windows.Window
    {
        /// <summary>
        /// Queried once in the constructor, and its ID decides whether the window runs in demo or
        /// normal mode.
        /// </summary>
        private Dongle dongle=new Dongle();
        /// <summary>
        /// Set only in the constructor. setDevice checks it and does nothing in DEMO.
        /// </summary>
        private version _version;
        /// <summary>
        /// Stays null until setDevice creates a reader. Every card operation returns early while it
        /// is null. Choosing another device replaces it.
        /// </summary>
        private Mifare1KReader lector;
        /// <summary>
        /// Fetched again from the reader at the start of every read and write, so it always
        /// describes the card currently on the reader.
        /// </summary>
        private CardLibrary.CardInfo infoTarjeta;
        /// <summary>
        /// The selected sector's bytes taken from mifare1KData. MostrarDatosSector reads them as
        /// consecutive 16-byte blocks, and null means there is nothing to show.
        /// </summary>
        private byte[] datosTemporales;
        /// <summary>
        /// Filled through the out parameter of GetData together with datosTemporales. It decides
        /// the red error colouring and whether the write buttons are enabled.
        /// </summary>
        private dataSector.EstadoSector estadoDatos;

        /// <summary>
        /// InitializeComponent must run first, because the dongle check, setDevice and setLang all
        /// touch named controls and popups.
        /// </summary>
        public Mifare1KEditor()
        {
            InitializeComponent();
            try
            {
                // An empty ID means no dongle is present. In demo mode no reader is created, so
                // lector stays null and every read or write returns early.
                if (dongle.obtenerID() == "")
                {
                    MessageBox.Show("Debe conectar el dongle al pc", "Error Dongle", MessageBoxButton.OK, MessageBoxImage.Error);
                    // In demo mode the saved device and language are never applied, so the header
                    // buttons keep their XAML defaults.
                    _version = version.DEMO;
                }
                else
                {
                    _version = version.NORNAL;
                    // The saved device index matches the numbers written in setDevice: 0 EVOLIS, 1
                    // LGM_6600, 2 LGM_4200, 3 LGM_2200. Any other value leaves lector null.
                    switch (Properties.Settings.Default.device)
                    {
                        case 0:
                            setDevice(Mifare1KReader.ReaderInterface.EVOLIS);
                            break;
                        case 1:
                            setDevice(Mifare1KReader.ReaderInterface.LGM_6600);
                            break;
                        case 2:
                            setDevice(Mifare1KReader.ReaderInterface.LGM_4200);
                            break;
                        case 3:
                            setDevice(Mifare1KReader.ReaderInterface.LGM_2200);
                            break;
                    }
                    // Applies the saved culture code, which also saves it again and reloads the
                    // localized string dictionary.
                    setLang(Properties.Settings.Default.language);
                    this.selectorSector.SelectedIndex = 0;
                }

            }
            catch (Exception ex)
            {
                // Any failure during startup, including an invalid saved culture code in setLang,
                // is only shown to the user, and the window still opens.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Switches the UI to a culture code. It sets the thread cultures, saves the code, updates
        /// the language header button, reloads the string dictionary and closes the language popup.
        /// </summary>
        private void setLang(string Langcode)
        {
            // Cultura
            CultureInfo cultureInfo = new CultureInfo(Langcode);
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;

            Properties.Settings.Default.language = Langcode;
            Properties.Settings.Default.Save();

            // Only the four codes the language buttons send have a flag and label. Any other code
            // still sets the culture and is saved, but the header is left as it was.
            switch (Langcode)
            {
                case "es-ES":
                    this.headerBtnIdioma.Imagen = (ImageSource)Application.Current.FindResource("Flag_Spain");
                    
                    this.headerBtnIdioma.Text = "Español";
                    break;
                case "fr-FR":
                    this.headerBtnIdioma.Imagen = (ImageSource)Application.Current.FindResource("Flag_France");
                    
                    this.headerBtnIdioma.Text = "Français";
                    break;
                case "en-GB":
                    this.headerBtnIdioma.Imagen = (ImageSource)Application.Current.FindResource("Flag_UK");
                    
                    this.headerBtnIdioma.Text = "English";
                    break;
                case "pt-PT":
                    this.headerBtnIdioma.Imagen = (ImageSource)Application.Current.FindResource("Flag_Portugal");
                    
                    this.headerBtnIdioma.Text = "Português";
                    break;
                default:
                    break;
            }
            try
            {
                // The second merged dictionary is assumed to hold the localized strings. For
                // "fr-FR" it is pointed at "localization/strings.fr-FR.xaml". Any failure is
                // swallowed and the previous strings stay in use.
                Application.Current.Resources.MergedDictionaries[1].Source = new Uri("localization/strings." + Langcode + ".xaml", UriKind.Relative);
            }
            catch { }
            this.popIdioma.IsOpen = false;
        }

        /// <summary>
        /// Creates a new reader for the chosen interface, stores its index in the settings and
        /// shows its image and name on the device header button.
        /// </summary>
        private void setDevice(Mifare1KReader.ReaderInterface rInterface)
        {
            // With no dongle no reader is ever created, so device buttons have no effect in demo
            // mode.
            if (this._version == version.DEMO)
                return;
            switch (rInterface)
            {
                case Mifare1KReader.ReaderInterface.EVOLIS:
                    
                    this.lector = new Mifare1KReader(Mifare1KReader.ReaderInterface.EVOLIS);
                    Properties.Settings.Default.device = 0;
                    this.headerBtnDevice.Imagen = (ImageSource)Application.Current.FindResource("Device_Evolis");
                    this.headerBtnDevice.Text = "Evolis";
                    break;
                case Mifare1KReader.ReaderInterface.LGM_6600:
                    this.lector = new Mifare1KReader(Mifare1KReader.ReaderInterface.LGM_6600);
                    Properties.Settings.Default.device = 1;
                    this.headerBtnDevice.Imagen = (ImageSource)Application.Current.FindResource("Device_LGM6600");
                    this.headerBtnDevice.Text = "LGM6600";
                    break;
                case Mifare1KReader.ReaderInterface.LGM_4200:
                    this.lector = new Mifare1KReader(Mifare1KReader.ReaderInterface.LGM_4200);
                    Properties.Settings.Default.device = 2;
                    this.headerBtnDevice.Imagen = (ImageSource)Application.Current.FindResource("Device_LGM6600");
                    this.headerBtnDevice.Text = "LGM4200";
                    break;
                case Mifare1KReader.ReaderInterface.LGM_2200:
                    this.lector = new Mifare1KReader(Mifare1KReader.ReaderInterface.LGM_2200);
                    Properties.Settings.Default.device = 3;
                    this.headerBtnDevice.Imagen = (ImageSource)Application.Current.FindResource("Device_LGM6600");
                    this.headerBtnDevice.Text = "LGM2200";
                    break;
            }
            // The settings are saved once after the switch, so the device number written in the
            // branch is persisted.
            Properties.Settings.Default.Save();
        }

        #region Código principal

        /// <summary>
        /// Reads every sector of the card on the reader into mifare1KData. Afterwards the reader is
        /// closed and the wait cursor is cleared on each exit path.
        /// </summary>
        private void leerTarjeta()
        {
            if (this.lector == null)
                return;
            this.Cursor = Cursors.Wait;
            // The selectors go back to their first entries and the cached sector bytes are
            // dropped, so stale data from an earlier card is not shown while reading.
            this.selectorSector.SelectedIndex = 0;
            this.selectorBloque.SelectedIndex = 0;
            this.datosTemporales = null;

            byte[] defaultKey;

            try
            {
                // ReadPassword can throw. The error is shown and the method returns before the
                // reader is opened, so no Close is needed there.
                defaultKey = mifare1KData.ReadPassword;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                this.Cursor = Cursors.Arrow;
                return;
            }

            // When Open returns false, nothing is read and execution goes straight to Close below.
            if (this.lector.Open())
            {
                try
                {
                    this.infoTarjeta = lector.ReadInfo();
                    // The card info is passed to mifare1KData before the null check, so a missing
                    // card is also reported to it.
                    mifare1KData.SetInfo(infoTarjeta);
                    if (this.infoTarjeta != null)
                    {
                        // Sectors 0 to 15 are read in order with the read key. Each sector's
                        // success or failure is recorded separately by leerSector.
                        for (byte i = 0; i < 16; i++)
                        {
                            leerSector(this.infoTarjeta, i, defaultKey);
                        }
                    }
                    else
                    {
                        // No card was found. The reader is closed and the cursor reset here
                        // because this path returns early.
                        MessageBox.Show((String)Application.Current.FindResource("Tarjeta No Encontrada"));
                        this.lector.Close();
                        this.Cursor = Cursors.Arrow;
                        return;
                    }
                    
                }
                catch (Exception ex)
                {
                    // An exception from ReadInfo or from storing a sector stops the loop, so later
                    // sectors are not read in this pass.
                    MessageBox.Show(ex.Message);
                }
            }
            // Close is called even when Open returned false.
            this.lector.Close();
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Reads one sector and records it in mifare1KData as Leido with its bytes, or as Erroneo
        /// with null data. The reader must already be open.
        /// </summary>
        private void leerSector(CardLibrary.CardInfo info, byte sector, byte[] key)
        {
            try
            {
                // The key is tried first. A null result is marked Erroneo straight away, because
                // only an exception leads to the retry below.
                byte[] mifareData = this.lector.ReadSector(this.infoTarjeta, sector, key);

                if (mifareData != null)
                {
                    mifare1KData.SetData(dataSector.EstadoSector.Leido, sector, mifareData);
                }
                else
                {
                    mifare1KData.SetData(dataSector.EstadoSector.Erroneo, sector, null);
                }
            }
            catch
            {
                // When the read key fails, the read is retried with the key stored for this
                // sector. If no such key exists, or the retry fails or returns null, the sector is
                // marked Erroneo.
                byte[] data = mifare1KData.GetSectorPassword(sector);
                if (data != null)
                {
                    try
                    {
                        byte[] mifareData = this.lector.ReadSector(this.infoTarjeta, sector, data);
                        if (mifareData != null)
                        {
                            mifare1KData.SetData(dataSector.EstadoSector.Leido, sector, mifareData);
                        }
                        else
                        {
                            mifare1KData.SetData(dataSector.EstadoSector.Erroneo, sector, null);
                        }
                    }
                    catch
                    {
                        mifare1KData.SetData(dataSector.EstadoSector.Erroneo, sector, null);
                    }
                }
                else
                {
                    mifare1KData.SetData(dataSector.EstadoSector.Erroneo, sector, null);
                }
            }
        }

        /// <summary>
        /// Selects a sector and, optionally, a block so their data is shown. e.Bloque is the block
        /// number inside the sector, or -1 for the whole sector.
        /// </summary>
        private void mifare1KData_RequestShowData(object sender, RequestedShowDataEvent e)
        {
            int prevSector = this.selectorSector.SelectedIndex;
            this.selectorSector.SelectedIndex = e.Sector;
            // Assigning the index that is already selected raises no SelectionChanged, so the
            // handler is called directly to reload the sector data.
            if (prevSector == e.Sector)
            {
                this.selectorSector_SelectionChanged(this, null);
            }

            int prevBloque;

            if (e.Bloque != -1)
            {
                prevBloque = this.selectorBloque.SelectedIndex;
                // Sector 0's block list leaves out block 0, so block numbers shift down by one.
                // Block 2 of sector 0 becomes list index 1, while block 2 of sector 5 stays index
                // 2.
                if (e.Sector == 0)
                {
                    this.selectorBloque.SelectedIndex = e.Bloque - 1;
                }
                else
                {
                    this.selectorBloque.SelectedIndex = e.Bloque;
                }

                this.tabEscribir.SelectedItem = this.tabBloque;
                // This compares the requested block number with the previous list index. When they
                // match, the block handler is called directly, since an unchanged selection raises
                // no event.
                if (e.Bloque == prevBloque)
                {
                    this.selectorBloque_SelectionChanged(this, null);
                }
            }
            else
            {
                // With -1 the sector tab is shown and the block selector goes back to its first
                // entry.
                this.tabEscribir.SelectedItem = this.tabSector;
                this.selectorBloque.SelectedIndex = 0;
            }
        }

        #endregion

        #region Utilidades para muestra de datos

        /// <summary>
        /// Renders datosTemporales into the three block editors, the single-block view and the text
        /// box in hex or ASCII. It also sets the write buttons from estadoDatos.
        /// </summary>
        private void MostrarDatosSector()
        {
            // Selection and radio events can fire while the XAML is still loading, before the
            // controls this method uses are ready.
            if (!this.IsLoaded)
                return;
            // A sector that could not be read cannot be written from this window until it is read
            // successfully.
            if (estadoDatos == dataSector.EstadoSector.Erroneo)
            {
                this.btnEscribirSector.IsEnabled = false;
                this.btnEscribirBloque.IsEnabled = false;
            }
            else
            {
                this.btnEscribirSector.IsEnabled = true;
                this.btnEscribirBloque.IsEnabled = true;
            }

            // Every display is cleared first, so a sector with no data (datosTemporales null) is
            // left empty after the return below.
            this.sectorData.Clear();
            this.sectorBloque1.Datos = null;
            this.sectorBloque2.Datos = null;
            this.sectorBloque3.Datos = null;
            bloqueIndividualLeer.Datos = null;
            BloqueIndividualEscribir.Datos = null;

            // Sector 0 has no editable block 0 group. Other sectors show it at the same height as
            // the block 2 group.
            if (this.selectorSector.SelectedIndex != 0)
            {
                this.grupoBloque0.Visibility = Visibility.Visible;
                this.grupoBloque0.Height = this.grupoBloque2.Height;
            }
            else
            {
                this.grupoBloque0.Visibility = Visibility.Collapsed;
                this.grupoBloque0.Height = 0;
            }

            if (this.datosTemporales == null)
                return;

            // For sectors other than 0, bytes 0–15 go to sectorBloque1, 16–31 to sectorBloque2 and
            // 32–47 to sectorBloque3. Sector 0 has only two blocks, so bytes 0–15 go to
            // sectorBloque2 and 16–31 to sectorBloque3.
            byte[] datosTemp = new byte[16];
            Array.Copy(this.datosTemporales, 0, datosTemp, 0, 16);
            if (this.selectorBloque.SelectedIndex == 0)
            {
                // The read-only single-block view gets its own copy, so it does not share an array
                // with the sector editor. It shows the block at the selected list index.
                this.bloqueIndividualLeer.Datos = (byte[])datosTemp.Clone();
            }
            if (this.selectorSector.SelectedIndex != 0)
            {
                this.sectorBloque1.Datos = datosTemp;
            }
            else
            {
                this.sectorBloque2.Datos = datosTemp;
            }

            datosTemp = new byte[16];
            Array.Copy(this.datosTemporales, 16, datosTemp, 0, 16);
            if (this.selectorSector.SelectedIndex != 0)
            {
                this.sectorBloque2.Datos = datosTemp;
            }
            else
            {
                this.sectorBloque3.Datos = datosTemp;
            }
            if (this.selectorBloque.SelectedIndex == 1)
            {
                this.bloqueIndividualLeer.Datos = (byte[])datosTemp.Clone();
            }

            // The third 16-byte block exists only for sectors other than 0, so only those copy
            // bytes 32–47.
            if (this.selectorSector.SelectedIndex != 0)
            {
                datosTemp = new byte[16];
                Array.Copy(this.datosTemporales, 32, datosTemp, 0, 16);
                this.sectorBloque3.Datos = datosTemp;
                if (this.selectorBloque.SelectedIndex == 2)
                {
                    this.bloqueIndividualLeer.Datos = (byte[])datosTemp.Clone();
                }
            }

            if (this.radioHex.IsChecked.Value)
            {

                // Each byte is written as two uppercase hex digits and a space, with a line break
                // after every 16 bytes. The byte 10 becomes "0A ".
                for (int i = 0; i < this.datosTemporales.Length; i++)
                {
                    string temp = string.Format("{0:X02} ", this.datosTemporales[i]);
                    this.sectorData.AppendText(temp);
                    if ((i + 1) % 16 == 0)
                    {
                        this.sectorData.AppendText(Environment.NewLine);
                    }
                }
            }
            else
            {
                int bloque = 0;
                int Tamaño = 16;

                // Bytes are decoded as ASCII in chunks of up to 16, with a line break between
                // chunks. With 40 bytes the chunks start at 0 and 16, and at 32 the size shrinks
                // to the 8 bytes left. An empty array writes nothing.
                while (bloque < this.datosTemporales.Length && Tamaño != 0)
                {
                    if (bloque + Tamaño >= this.datosTemporales.Length)
                    {
                        Tamaño = this.datosTemporales.Length - bloque;
                    }

                    string temp = Encoding.ASCII.GetString(this.datosTemporales, bloque, Tamaño);
                    // NUL bytes become spaces so empty card areas show as blanks in the text box.
                    this.sectorData.AppendText(temp.Replace('\0', ' '));
                    bloque += Tamaño;

                    if (bloque < this.datosTemporales.Length)
                    {
                        this.sectorData.AppendText(Environment.NewLine);
                    }
                }
            }
        }

        #endregion

        #region Métodos de eventos

        /// <summary>
        /// Rebuilds the block list for the new sector, loads its stored data and state from
        /// mifare1KData, colours the text box by state and redraws everything.
        /// </summary>
        private void selectorSector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Other sectors list blocks "0", "1" and "2", while sector 0 lists only two. The item
            // count shows which layout is current, so the "0" entry is removed or added only when
            // switching between the two kinds.
            if (this.selectorSector.SelectedIndex == 0 && this.selectorBloque.Items.Count == 3)
            {
                this.selectorBloque.Items.RemoveAt(0);
                this.grupoBloque0.Visibility = Visibility.Collapsed;
                this.grupoBloque0.Height = 0;
            }
            else if (this.selectorSector.SelectedIndex != 0 && this.selectorBloque.Items.Count == 2)
            {
                this.grupoBloque0.Visibility = Visibility.Visible;
                this.grupoBloque0.Height = this.grupoBloque2.Height;
                ComboBoxItem cmb = new ComboBoxItem();
                cmb.Content = "0";
                this.selectorBloque.Items.Insert(0, cmb);
            }
            // GetData returns the bytes and, through the out parameter, the read state that the
            // colouring and MostrarDatosSector depend on.
            this.datosTemporales = mifare1KData.GetData(this.selectorSector.SelectedIndex, out this.estadoDatos);
            // Resetting the block index can trigger selectorBloque_SelectionChanged, which redraws
            // using the data and state just loaded.
            this.selectorBloque.SelectedIndex = 0;

            if (this.estadoDatos == dataSector.EstadoSector.Erroneo)
            {
                this.sectorData.Background = Brushes.Red;
                this.sectorData.Foreground = Brushes.White;
            }
            else
            {
                this.sectorData.Background = SystemColors.WindowBrush;
                this.sectorData.Foreground = SystemColors.ControlTextBrush;
            }

            this.MostrarDatosSector();
        }

        private void formBase_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The window can be dragged by holding the left button anywhere that forwards mouse
            // moves to this handler.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void btnMinimizar_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnLeer_Click(object sender, RoutedEventArgs e)
        {
            this.leerTarjeta();
        }

        /// <summary>
        /// Writes the block shown in BloqueIndividualEscribir to the selected sector and block. It
        /// then updates the matching sector editor, stores the rebuilt sector in mifare1KData and
        /// shows the written block.
        /// </summary>
        private void btnEscribirBloque_Click(object sender, RoutedEventArgs e)
        {
            byte[] defaultKey;

            try
            {
                // ReadPassword is read before the reader check, so a failure is shown even when no
                // reader exists.
                defaultKey = mifare1KData.ReadPassword;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }


            if (this.lector == null)
                return;
            this.Cursor = Cursors.Wait;
            if (this.lector.Open())
            {
                try
                {
                    this.infoTarjeta = lector.ReadInfo();
                    if (this.infoTarjeta != null)
                    {
                        // The block list index plus this offset gives the physical block. In
                        // sector 0, index 0 means block 1. In sector 5, index 2 means block 2.
                        byte modifier = 0;
                        if (this.selectorSector.SelectedIndex == 0)
                        {
                            modifier = 1;
                        }

                        byte[] data = this.BloqueIndividualEscribir.Datos;

                        // A key stored for this sector takes priority. The common read key is used
                        // only when none is stored.
                        byte[] defaultSectorKey = mifare1KData.GetSectorPassword(this.selectorSector.SelectedIndex);

                        if (defaultSectorKey != null)
                        {
                            this.lector.WriteBlock(this.infoTarjeta, (byte)this.selectorSector.SelectedIndex, (byte)(this.selectorBloque.SelectedIndex + modifier), defaultSectorKey, data);
                        }
                        else
                        {
                            this.lector.WriteBlock(this.infoTarjeta, (byte)this.selectorSector.SelectedIndex, (byte)(this.selectorBloque.SelectedIndex + modifier), defaultKey, data);
                        }

                        // The written bytes are placed in the editor that MostrarDatosSector uses
                        // for that block, keeping the editors in step with the card.
                        if (this.selectorSector.SelectedIndex > 0)
                        {
                            if (this.selectorBloque.SelectedIndex == 0)
                            {
                                this.sectorBloque1.Datos = data;
                            }
                            if (this.selectorBloque.SelectedIndex == 1)
                            {
                                this.sectorBloque2.Datos = data;
                            }
                            if (this.selectorBloque.SelectedIndex == 2)
                            {
                                this.sectorBloque3.Datos = data;
                            }
                        }
                        else
                        {
                            if (this.selectorBloque.SelectedIndex == 0)
                            {
                                this.sectorBloque2.Datos = data;
                            }
                            if (this.selectorBloque.SelectedIndex == 1)
                            {
                                this.sectorBloque3.Datos = data;
                            }
                        }

                        // The sector is rebuilt from the editors, 32 bytes for sector 0 and 48 for
                        // others. Array.Copy throws if any editor has no data, and the catch below
                        // then shows the error after the card was already written.
                        if (this.selectorSector.SelectedIndex == 0)
                        {
                            data = new byte[32];
                            Array.Copy(this.sectorBloque2.Datos, 0, data, 0, 16);
                            Array.Copy(this.sectorBloque3.Datos, 0, data, 16, 16);
                        }
                        else
                        {
                            data = new byte[48];
                            Array.Copy(this.sectorBloque1.Datos, 0, data, 0, 16);
                            Array.Copy(this.sectorBloque2.Datos, 0, data, 16, 16);
                            Array.Copy(this.sectorBloque3.Datos, 0, data, 32, 16);
                        }

                        // The rebuilt bytes are stored as read data, so the cached copy matches
                        // what was written.
                        this.mifare1KData.SetData(dataSector.EstadoSector.Leido, this.selectorSector.SelectedIndex, data);

                        // The physical block number is passed, and RequestShowData converts it
                        // back to a list index for sector 0.
                        this.mifare1KData_RequestShowData(this, new RequestedShowDataEvent((byte)this.selectorSector.SelectedIndex, this.selectorBloque.SelectedIndex + modifier));
                        
                        System.Windows.MessageBox.Show((String)Application.Current.FindResource("Datos Escritos"));
                    }
                    else
                    {
                        System.Windows.MessageBox.Show((String)Application.Current.FindResource("Tarjeta No Encontrada"));
                        this.lector.Close();
                        this.Cursor = Cursors.Arrow;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            // The cursor is reset and the reader closed on every path except the "no card" return,
            // which does both itself.
            this.Cursor = Cursors.Arrow;
            this.lector.Close();
        }

        private void radioTexto_Checked(object sender, RoutedEventArgs e)
        {
            this.MostrarDatosSector();
        }

        private void selectorBloque_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.MostrarDatosSector();
        }

        /// <summary>
        /// Writes all data blocks of the selected sector from the editors. It then stores them in
        /// mifare1KData and shows the whole sector again.
        /// </summary>
        private void btnEscribirSector_Click(object sender, RoutedEventArgs e)
        {
            byte[] defaultKey;

            try
            {
                defaultKey = mifare1KData.ReadPassword;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            if (this.lector == null)
                return;
            this.Cursor = Cursors.Wait;
            if (this.lector.Open())
            {
                try
                {
                    this.infoTarjeta = lector.ReadInfo();
                    if (this.infoTarjeta != null)
                    {
                        byte[] data;
                        // The same layout as MostrarDatosSector is used: two blocks (32 bytes) for
                        // sector 0 and three (48 bytes) for the others. A missing editor value
                        // makes Array.Copy throw before anything is written.
                        if (this.selectorSector.SelectedIndex == 0)
                        {
                            data = new byte[32];
                            Array.Copy(this.sectorBloque2.Datos, 0, data, 0, 16);
                            Array.Copy(this.sectorBloque3.Datos, 0, data, 16, 16);
                        }
                        else
                        {
                            data = new byte[48];
                            Array.Copy(this.sectorBloque1.Datos, 0, data, 0, 16);
                            Array.Copy(this.sectorBloque2.Datos, 0, data, 16, 16);
                            Array.Copy(this.sectorBloque3.Datos, 0, data, 32, 16);
                        }

                        // The sector's own stored key is preferred over the common read key, as in
                        // the block write.
                        byte[] defaultSectorKey = mifare1KData.GetSectorPassword(this.selectorSector.SelectedIndex);

                        if (defaultSectorKey != null)
                        {
                            this.lector.WriteSector(this.infoTarjeta, (byte)this.selectorSector.SelectedIndex, defaultSectorKey, data);
                        }
                        else
                        {
                            this.lector.WriteSector(this.infoTarjeta, (byte)this.selectorSector.SelectedIndex, defaultKey, data);
                        }
                        // Marking the sector Leido also turns the write buttons back on if it was
                        // Erroneo before.
                        this.mifare1KData.SetData(dataSector.EstadoSector.Leido, this.selectorSector.SelectedIndex, data);

                        // -1 asks for the whole-sector view on the sector tab.
                        this.mifare1KData_RequestShowData(this, new RequestedShowDataEvent((byte)this.selectorSector.SelectedIndex, -1));

                        System.Windows.MessageBox.Show((String)Application.Current.FindResource("Datos Escritos"));
                    }
                    else
                    {
                        System.Windows.MessageBox.Show((String)Application.Current.FindResource("Tarjeta No Encontrada"));
                        this.lector.Close();
                        this.Cursor = Cursors.Arrow;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            this.lector.Close();
            this.Cursor = Cursors.Arrow;
        }

        private void btnIdioma_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the language popup. The mouse-leave handlers below close it again.
            this.popIdioma.IsOpen = !this.popIdioma.IsOpen;
        }

        private void btnDevice_Click(object sender, RoutedEventArgs e)
        {
            this.popDevice.IsOpen = !this.popDevice.IsOpen;
        }

        /// <summary>
        /// Leaving the button closes the popup only when the pointer has not moved onto the popup
        /// itself, so it can be reached from the button.
        /// </summary>
        private void btnIdioma_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this.popIdioma.IsMouseOver)
            {
                this.popIdioma.IsOpen = false;
            }
        }

        private void btnDevice_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!this.popDevice.IsMouseOver)
            {
                this.popDevice.IsOpen = false;
            }
        }

        /// <summary>
        /// The popup stays open while the pointer goes back to its button, and closes once the
        /// pointer is over neither.
        /// </summary>
        private void popIdioma_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this.btnIdioma.IsMouseOver)
            {
                this.popIdioma.IsOpen = false;
            }
        }

        private void popDevice_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this.btnDevice.IsMouseOver)
            {
                this.popDevice.IsOpen = false;
            }
        }

        private void btnLangPortuguesse_Click(object sender, RoutedEventArgs e)
        {
            // setLang also saves the choice, so the language is restored on the next start.
            this.setLang("pt-PT");
            this.popIdioma.IsOpen = false;
        }

        private void btnLangFrench_Click(object sender, RoutedEventArgs e)
        {
            this.setLang("fr-FR");
            this.popIdioma.IsOpen = false;
        }

        private void btnLangEnglish_Click(object sender, RoutedEventArgs e)
        {
            
            this.setLang("en-GB");
            this.popIdioma.IsOpen = false;
        }

        private void btnLangSpanish_Click(object sender, RoutedEventArgs e)
        {
            
            this.setLang("es-ES");
            this.popIdioma.IsOpen = false;
        }

        private void btnDeviceEvolis_Click(object sender, RoutedEventArgs e)
        {
            // In demo mode setDevice returns at once, so only the popup closes.
            this.setDevice(Mifare1KReader.ReaderInterface.EVOLIS);
            this.popDevice.IsOpen = false;
        }

        private void btnDeviceLGM6600_Click(object sender, RoutedEventArgs e)
        {
            this.setDevice(Mifare1KReader.ReaderInterface.LGM_6600);
            this.popDevice.IsOpen = false;
        }

        private void btnDeviceLGM4200_Click(object sender, RoutedEventArgs e)
        {
            this.setDevice(Mifare1KReader.ReaderInterface.LGM_4200);
            this.popDevice.IsOpen = false;
        }

        private void btnDeviceLGM2200_Click(object sender, RoutedEventArgs e)
        {
            this.setDevice(Mifare1KReader.ReaderInterface.LGM_2200);
            this.popDevice.IsOpen = false;
        }

        /// <summary>
        /// Redraws the sector in hex. radioTexto_Checked does the same for ASCII text.
        /// </summary>
        private void radioHex_Checked(object sender, RoutedEventArgs e)
        {
            this.MostrarDatosSector();
        }

        #endregion

        #region clases auxiliares

        /// <summary>
        /// DEMO runs without a reader and NORNAL with the device from the settings, as decided by
        /// the dongle check in the constructor.
        /// </summary>
        private enum version
        {
            DEMO,
            NORNAL
        }
        #endregion

    }
}
