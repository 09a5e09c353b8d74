/**********************************************************************
 *             CLASE DE INTERCAMBIO DEL SECTOR SELECCIONADO           *
 **********************************************************************/

using System;
namespace IxreTix.code{
	/// <summary>
	/// EventArgs carrying a sector number as a byte and a block number as an int, both fixed at
	/// construction and exposed read-only through Sector and Bloque.
	/// </summary>
	public class RequestedShowDataEvent: EventArgs{
		private byte sector;
		private int bloque;
        public RequestedShowDataEvent(byte sector, int bloque)
        {
			this.sector = sector;
			this.bloque = bloque;
		}
        public byte Sector {
			get{
				return sector;
			}
		}
		public int Bloque{
			get{
				return bloque;
			}
		}
	}//FIN de la clase RequestedShowDataEvent
}
