// Stand-in for the card reader/encoder's library (Evolis, LGM 6600/4200/2200), a device that is not
// here. Every reader holds one plain in-memory MIFARE Classic 1K card: 16 sectors of 4 blocks of 16
// bytes, block 3 of each sector being its trailer, whose key A (FF FF FF FF FF FF) opens the sector.

using System;

namespace CardLibrary
{
    /// <summary>
    /// Identificador de la tarjeta leida.
    /// </summary>
    public class CardInfo
    {
        public CardInfo(string id)
        {
            this.Id = id;
        }

        public string Id { get; private set; }
    }
}

namespace CardLibrary.GenericReaders
{
    public class Mifare1KReader
    {
        public enum ReaderInterface
        {
            EVOLIS,
            LGM_6600,
            LGM_4200,
            LGM_2200
        }

        private const int BLOCK = 16;
        private const int SECTOR = 4 * BLOCK;

        private readonly byte[] card = new byte[16 * SECTOR];

        public Mifare1KReader(ReaderInterface rInterface)
        {
            // Block 0 of sector 0 starts with the card's 4-byte id.
            byte[] id = new byte[4];
            new Random().NextBytes(id);
            id.CopyTo(card, 0);
            for (int s = 0; s < 16; s++)
            {
                int trailer = s * SECTOR + 3 * BLOCK;
                for (int i = 0; i < BLOCK; i++)
                {
                    card[trailer + i] = 0xFF;
                }
                card[trailer + 7] = 0x07;
                card[trailer + 8] = 0x80;
                card[trailer + 9] = 0x69;
            }
        }

        public bool Open()
        {
            return true;
        }

        public void Close()
        {
        }

        public CardInfo ReadInfo()
        {
            return new CardInfo(BitConverter.ToString(card, 0, 4).Replace("-", string.Empty));
        }

        /// <summary>
        /// Blocks 1-2 of sector 0 (32 bytes), blocks 0-2 of the others (48 bytes).
        /// </summary>
        public byte[] ReadSector(CardInfo info, byte sector, byte[] key)
        {
            Authenticate(sector, key);
            int first = sector == 0 ? BLOCK : 0;
            byte[] data = new byte[3 * BLOCK - first];
            Array.Copy(card, sector * SECTOR + first, data, 0, data.Length);
            return data;
        }

        public void WriteBlock(CardInfo info, byte sector, byte block, byte[] key, byte[] data)
        {
            Authenticate(sector, key);
            Array.Copy(data, 0, card, sector * SECTOR + block * BLOCK, BLOCK);
        }

        /// <summary>
        /// Takes the bytes that ReadSector gives for the same sector.
        /// </summary>
        public void WriteSector(CardInfo info, byte sector, byte[] key, byte[] data)
        {
            Authenticate(sector, key);
            int first = sector == 0 ? BLOCK : 0;
            Array.Copy(data, 0, card, sector * SECTOR + first, 3 * BLOCK - first);
        }

        /// <summary>
        /// Throws unless key is the sector's key A, held in the first 6 bytes of its trailer.
        /// </summary>
        private void Authenticate(byte sector, byte[] key)
        {
            for (int i = 0; i < 6; i++)
            {
                if (key == null || key.Length != 6 || card[sector * SECTOR + 3 * BLOCK + i] != key[i])
                {
                    throw new UnauthorizedAccessException("La clave no abre el sector " + sector);
                }
            }
        }
    }
}
