using System.Windows.Controls;

namespace CardProg3
{
    public partial class CardInfo : UserControl
    {
        public CardInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Muestra el identificador de la tarjeta; null lo borra.
        /// </summary>
        public void SetInfo(CardLibrary.CardInfo info)
        {
            this.idTarjeta.Text = info == null ? string.Empty : info.Id;
        }
    }
}
