/*
 * Filters the box on every text change so it keeps only spaces, digits and the letters A to F in
 * upper case, then tries to put the caret back where it was.
 */
using System;
using System.Windows.Controls;

namespace CardProg3.controls 
{
    /// <summary>
    /// Cuadro de texto en el que se pueden introducir caracteres en formato hexadecimal
    /// </summary>
    class HexTextbox : TextBox
    {
        private void corregirTexto(string s)
        {
            // Letters are uppercased before filtering, so "1g a" becomes "1G A" and is kept as "1
            // A".
            s = s.ToUpper();
            int indice = this.CaretIndex;

            string nuevo = string.Empty;

            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == ' ' || Char.IsNumber(s[i]) || (s[i] >= 'A' && s[i] <= 'F'))
                {
                    nuevo += s[i];
                }
            }

            this.Text = nuevo;

            try
            {
                this.CaretIndex = indice;
            }
            catch
            {
                this.CaretIndex = nuevo.Length;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            this.corregirTexto(this.Text);
            base.OnTextChanged(e);
        }
    }
}
