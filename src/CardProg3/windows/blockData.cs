using System;
using CardProg3.controls;

namespace CardProg3.windows
{
    /// <summary>
    /// Editor de un bloque de 16 bytes, un caracter por byte.
    /// </summary>
    class blockData : dataTextbox
    {
        /// <summary>
        /// Los 16 bytes del bloque (0 los no escritos); null lo borra.
        /// </summary>
        public byte[] Datos
        {
            get { return Array.ConvertAll(this.Text.Substring(0, this.MaxLength).ToCharArray(), c => (byte)c); }
            set { this.Text = value == null ? null : new string(Array.ConvertAll(value, b => (char)b)); }
        }
    }
}
