using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using IxreTix.code;

namespace CardProg3
{
    public partial class dataSector : UserControl
    {
        public enum EstadoSector
        {
            Vacio,
            Erroneo,
            Leido
        }

        // Evento que se lanza al pulsar el sector, para ver el sector entero
        public event EventHandler<RequestedShowDataEvent> Clicked;

        private EstadoSector estado = EstadoSector.Vacio;

        public dataSector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sector de la tarjeta, 0 a 15: Mifare1K nombra los controles de "sector1" a "sector16".
        /// </summary>
        private byte Sector
        {
            get { return (byte)(int.Parse(this.Name.Substring("sector".Length)) - 1); }
        }

        /// <summary>
        /// Datos leidos del sector
        /// </summary>
        public byte[] Datos { get; set; }

        /// <summary>
        /// Estado del sector, con los colores de dataPreview
        /// </summary>
        public EstadoSector Estado
        {
            get
            {
                return estado;
            }
            set
            {
                estado = value;
                bool impar = Sector % 2 == 1;

                switch (estado)
                {
                    case EstadoSector.Erroneo:
                        this.contenedor.Background = impar ? Brushes.DarkRed : Brushes.Red;
                        this.etiquetaSector.Foreground = Brushes.White;
                        break;
                    case EstadoSector.Leido:
                        this.contenedor.Background = impar ? Brushes.DarkGreen : Brushes.Green;
                        this.etiquetaSector.Foreground = Brushes.White;
                        break;
                    default:
                        this.contenedor.Background = impar ? SystemColors.ControlLightBrush : Brushes.White;
                        this.etiquetaSector.Foreground = Brushes.Black;
                        break;
                }
            }
        }

        /// <summary>
        /// Clave propia del sector: 6 bytes cuando la caja tiene 12 digitos hexadecimales, si no null.
        /// </summary>
        public byte[] Password
        {
            get
            {
                string textoPass = this.password.Text.Replace(" ", string.Empty);
                if (textoPass.Length != 12)
                {
                    return null;
                }

                byte[] clave = new byte[6];
                for (int i = 0; i < textoPass.Length; i += 2)
                {
                    clave[i / 2] = Convert.ToByte(textoPass.Substring(i, 2), 16);
                }
                return clave;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.etiquetaSector.Text = Sector.ToString();
            this.Estado = estado;
        }

        private void contenedor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.Clicked != null)
            {
                this.Clicked(this, new RequestedShowDataEvent(Sector, -1));
            }
        }
    }
}
