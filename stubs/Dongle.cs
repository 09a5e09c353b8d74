// Stand-in for the hardware licence key (dongle), a device that is not here. No key is connected,
// so obtenerID() always gives "" and the program stays in its demo mode. It never reports a key.

namespace IxreTix.dongle
{
    public class Dongle
    {
        /// <summary>
        /// ID del dongle conectado; "" cuando no hay ninguno.
        /// </summary>
        public string obtenerID()
        {
            return "";
        }
    }
}
