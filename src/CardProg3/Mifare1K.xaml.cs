using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using CardLibrary;

using IxreTix.code;
using CardProg3.controls;

namespace CardProg3
{
    public partial class Mifare1K : UserControl
    {
        public event EventHandler<RequestedShowDataEvent> RequestShowData;

        /// <summary>
        /// Vector donde se almacenan los datos de todos los sectores leidos 
        /// </summary>
        private byte[][] datos;

        /// <summary>
        /// Slot i holds the data of sector i (0 to 15), while the XAML controls are named from 1
        /// ("sector1" to "sector16"). Every lookup below adds 1 for that reason.
        /// </summary>
        public Mifare1K()
        {
            InitializeComponent();
            datos = new byte[16][];
        }

        /// <summary>
        /// Muestra la informacion del identificador de la tarjeta
        /// </summary>
        /// <param name="info"></param>
        public void SetInfo(CardLibrary.CardInfo info)
        {
            this.cardInfo1.SetInfo(info);
        }

        /// <summary>
        /// Actualiza los datos de un sector 
        /// </summary>
        /// <param name="estado">Estado del sector a actualizar</param>
        /// <param name="sector">Sector a actualizar</param>
        /// <param name="data">Nuevos datos del sector</param>
        public void SetData(dataSector.EstadoSector estado, int sector, byte[] data)
        {
            // Any failure is swallowed, so a sector outside 0 to 15 or a missing control leaves
            // the view unchanged with no signal.
            try
            {
                //Almacenado de datos en el vector de datos
                this.datos[sector] = data;

                //Actualización de cada sector
                // The array slot is written before the controls are looked up, so datos can hold
                // new data even when the controls below are not updated.
                dataSector sect = (dataSector)this.LayoutRoot.FindName("sector" + (sector + 1).ToString());
                sect.Estado = estado;
                sect.Datos = data;

                //Actualización de cada sector en la vista composición
                dataPreview prev = (dataPreview)LayoutRoot.FindName("dataPreview" + (sector + 1).ToString());
                prev.Estado = estado;
                prev.Data = data;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Consigue los datos de un sector 
        /// </summary>
        /// <param name="sector">Sector del que queremos obtener los datos</param>
        /// <param name="estado">Devuelve el estado del sector</param>
        /// <returns>Array de bytes con los datos del sector</returns>
        public byte[] GetData(int sector, out dataSector.EstadoSector estado)
        {
            //Acceso al vector de datos
            byte[] sectorData = datos[sector];

            //Obtenemos la referencia al control, para el estado
            // Any sector outside 0 to 15 throws on the array access above. A sector that was never
            // set returns null along with the control's current state.
            dataSector dSector = (dataSector)this.LayoutRoot.FindName("sector" + (sector + 1).ToString());
            estado = dSector.Estado;  //Devolvemos el estado

            return sectorData;
        }

        /// <summary>
        /// Devuelve la contraseña de un sector determinado.
        /// </summary>
        /// <param name="sector">Sector que queremos comprobar la contraseña</param>
        /// <returns></returns>
        public byte[] GetSectorPassword(int sector)
        {
            //Obtenemos la referencia al control
            // Each sector control keeps its own key, separate from the shared key in the pass box.
            dataSector dSector = (dataSector)this.LayoutRoot.FindName("sector" + (sector + 1).ToString());

            return dSector.Password;
        }

        /// <summary>
        /// Devuelve la contraseña que se va a utilizar para acceder a cada sector de la tarjeta.
        /// Si la contraseña es incorrecta, saltará una excepción
        /// </summary>
        public byte[] ReadPassword
        {
            get
            {
                // A 6-byte key is 12 hex digits once spaces are removed. For example, "FF FF
                // FF FF FF FF" becomes six 0xFF bytes.
                byte[] password = new byte[6];
                string textoPass = this.pass.Text.Replace(" ", string.Empty);

                // Wrong length throws with a localised message from application resources, so
                // that resource key must exist.
                if (textoPass.Length != 12)
                {
                    throw new Exception((string)Application.Current.FindResource("Longitud Password Erronea"));
                }

                for (int i = 0; i < textoPass.Length; i += 2)
                {
                    // Each pair of digits becomes one byte. A non-hex pair makes
                    // Convert.ToByte throw a FormatException.
                    password[i / 2] = Convert.ToByte(textoPass.Substring(i, 2), 16);
                }

                return password;
            }
        }

        private void sector0_Clicked(object sender, RequestedShowDataEvent e)
        {
            // Both handlers re-raise the child's event with this control as sender, so listeners
            // only subscribe here.
            if (RequestShowData != null)
            {
                RequestShowData(this, e);
            }
        }

        private void dataPreview1_RequestShowData(object sender, RequestedShowDataEvent e)
        {
            if (RequestShowData != null)
            {
                RequestShowData(this, e);
            }
        }
    }
}
