/*
 * Shows one card sector as a list of hex rows, one row per block, and colours it by sector parity
 * and read state. Bloques builds the rows, Data fills them 16 bytes per row, and Estado sets the
 * colours. Data can change Estado to Vacio when it gets null or all-zero bytes, unless the sector
 * is already Erroneo. Selecting a row raises RequestShowData with the sector and a block index,
 * which is shifted by one for sector 0. Data writes only into rows that already exist, so Bloques
 * must be set before Data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

using IxreTix.code;

namespace CardProg3
{
    public partial class dataPreview : UserControl
    {
        // Evento que se lanza cuando se solicitan ver más datos sobre este bloque
        public event EventHandler<RequestedShowDataEvent> RequestShowData;

        /// <summary>
        /// Each row has a 1-pixel top border, so the list height is BLOCKHEIGHT + 1 per block; for
        /// example, 4 blocks give 48.
        /// </summary>
        private const int BLOCKHEIGHT = 11;
        private const int FONTSIZE = 8;

        private byte sector;
        private int bloques;
        private byte[] data;

        // Estado del sector (vacío, erroneo o leido)
        private dataSector.EstadoSector estado = dataSector.EstadoSector.Vacio;

        public dataPreview()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Número de sector de la tarjeta que representa este control.
        /// </summary>
        public byte Sector
        {
            get
            {
                return sector;
            }
            set
            {
                sector = value;

                this.etiquetaSector.Text = sector.ToString();
                // Odd sectors get the light system colour and even sectors get white, so
                // neighbouring sectors alternate. Estado repeats this parity for the container.
                if (sector % 2 == 1)
                {
                    this.LayoutRoot.Background = SystemColors.ControlLightBrush;
                }
                else
                {
                    this.LayoutRoot.Background = Brushes.White;
                }
            }
        }

        public int Bloques
        {
            get { return bloques; }
            set
            {
                bloques = value;
                // Rebuilding the rows discards any data already shown, so Data has to be set again
                // afterwards.
                this.listaBloques.Items.Clear();

                // Zero blocks collapse the control to no height and add no rows.
                if (value == 0)
                {
                    this.Height = 0;
                    return;
                }

                for (int i = 0; i < bloques; i++)
                {
                    ListBoxItem it = new ListBoxItem();
                    it.Content = "00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00";
                    it.BorderThickness = new Thickness(0, 1, 0, 0);
                    it.Height = BLOCKHEIGHT;
                    it.FontSize = FONTSIZE;
                    it.BorderBrush = Brushes.CornflowerBlue;
                    it.Foreground = Brushes.Black;

                    // The resource style is applied only once the control is loaded; rows built
                    // before that keep the default item style.
                    if (this.IsLoaded)
                    {
                        it.Style = (Style)Application.Current.FindResource("ListBoxItemStyle1");
                    }

                    this.listaBloques.Items.Add(it);
                }

                this.listaBloques.Height = (BLOCKHEIGHT + 1) * bloques;
                this.Height = this.listaBloques.Height;
            }
        }

        /// <summary>
        /// Estado de los datos de la tarjeta
        /// </summary>
        public dataSector.EstadoSector Estado
        {
            get
            {
                return estado;
            }
            set
            {
                estado = value;

                // Each state uses a darker shade on odd sectors to match the Sector alternation.
                // Any value not listed changes only the stored field.
                switch (estado)
                {
                    case dataSector.EstadoSector.Erroneo:
					{
						if (sector % 2 == 1) 
						{
							this.contenedor.Background = Brushes.DarkRed;
						}
						else 
						{
							this.contenedor.Background = Brushes.Red;
						}

                        this.etiquetaSector.Foreground = Brushes.White;
                    }
                    break;

                    case dataSector.EstadoSector.Leido:
					{
						if (sector % 2 == 1) 
						{
							this.contenedor.Background = Brushes.DarkGreen;
						}
						else 
						{
							this.contenedor.Background = Brushes.Green;
						}

                        this.etiquetaSector.Foreground = Brushes.White;
                    }
                    break;

                    case dataSector.EstadoSector.Vacio:
					{
						if (sector % 2 == 1) 
						{
							this.contenedor.Background = SystemColors.ControlLightBrush;
						}
						else 
						{
							this.contenedor.Background = Brushes.White;
						}

                        this.etiquetaSector.Foreground = Brushes.Black;
                    }
                    break;

                    default:
                    break;
                }
            }
        }

        /// <summary>
        /// Datos de la tarjeta asociados a este sector
        /// </summary>
        public byte[] Data
        {
            set
            {
                bool esVacio = true;
                data = value;
                int offset = 0;

				// Null resets every row to zeros and falls back to Vacio, but an Erroneo state is
				// kept so a failed read stays visible.
				if (data == null) 
				{
                    for (int i = 0; i < this.listaBloques.Items.Count; i++)
					{
						ListBoxItem it = (ListBoxItem)this.listaBloques.Items[i];
                        it.Content = "00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00";
                    }


                    if (estado != dataSector.EstadoSector.Erroneo)
                    {
                        this.Estado = dataSector.EstadoSector.Vacio;
                    }

					return;
				}
				
                // Rows take 16 bytes each from offsets 0, 16, 32 and so on. Example: 20 bytes over
                // 3 rows fill row 0, put 4 bytes in row 1 and leave row 2 as zeros. Bytes beyond
                // rows times 16 are neither shown nor checked.
                for (int i = 0; i < this.listaBloques.Items.Count; i++)
                {
                    string cadena = string.Empty;

                    int j;
                    for (j = 0; j < 16; j++)
                    {
                        if (offset + j < data.Length)
                        {
                            if (data[offset + j] != 0)
                            {
                                esVacio = false;
                            }

                            // Each byte becomes two uppercase hex digits and a space, so 10 gives
                            // "0A ".
                            cadena += string.Format("{0:X02} ", data[offset + j]);
                        }
                    }

                    offset += 16;

                    ListBoxItem it = (ListBoxItem)this.listaBloques.Items[i];

                    // A row that got no bytes shows the zero pattern instead of an empty line.
                    if (cadena == string.Empty)
                    {
                        it.Content = "00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00";
                    }
                    else
                    {
                        it.Content = cadena;
                    }
                }



                // Only when every shown byte is zero does the state become Vacio. A nonzero byte
                // leaves whatever state the caller set, and Erroneo is never overwritten here.
                if (esVacio && (Estado != dataSector.EstadoSector.Erroneo))
                {
                    this.Estado = dataSector.EstadoSector.Vacio;
                }
            }
        }

        private void listaBloques_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.listaBloques.SelectedIndex >= 0)
            {
                if (this.RequestShowData != null)
                {
                    //Si es sector 0, el bloque 0 es el de solo lectura (byte 0), el resto (bytes 1 al 15) no.
                    if (sector == 0)
                    {
                        // For sector 0 the reported block is the row index plus one, so selecting
                        // the first row reports block 1.
                        this.RequestShowData(this, new RequestedShowDataEvent(sector, this.listaBloques.SelectedIndex + 1));
                    }
                    else
                    {
                        // Other sectors report the row index unchanged, so the first row reports
                        // block 0.
                        this.RequestShowData(this, new RequestedShowDataEvent(sector, this.listaBloques.SelectedIndex));
                    }
                }
            }
        }
    }
}
