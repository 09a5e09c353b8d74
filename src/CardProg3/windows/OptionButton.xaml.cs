using System.Windows.Controls;
using System.Windows.Media;

namespace CardProg3.windows
{
    /// <summary>
    /// Contenido de los botones de la cabecera: imagen y texto.
    /// </summary>
    public partial class OptionButton : UserControl
    {
        public OptionButton()
        {
            InitializeComponent();
        }

        public ImageSource Imagen
        {
            get { return this.imagen.Source; }
            set { this.imagen.Source = value; }
        }

        public string Text
        {
            get { return this.texto.Text; }
            set { this.texto.Text = value; }
        }
    }
}
