/*
 * A fixed-width text box that keeps its real content in a private buffer of MaxLength characters.
 * Empty slots in the buffer hold '\0', and the box shows each one as '_'. Key and text-input
 * previews edit the buffer directly, in overwrite mode unless Insert has been toggled, and each
 * edit ends in setDisplayedText, which rewrites the visible text from the buffer. OnTextChanged
 * does the same, so any change the base TextBox makes on its own is replaced by the buffer's view.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace CardProg3.controls
{
    class dataTextbox : TextBox
    {
        /// <summary>
        /// False means overwrite mode, where typed characters replace those under the caret; the
        /// Insert key flips it.
        /// </summary>
        private bool isInsert;
        private string text = string.Empty;
        private string displayedText = string.Empty;

        public dataTextbox()
        {
            // Set before the first setDisplayedText, so the initial view is sixteen underscores.
            this.MaxLength = 16;
            setDisplayedText();
        }


        /// <summary>
        /// input text associated with this TextBox
        /// </summary>

        public new string Text
        {
            get { return text; }
            set
            {
                text = value;
                if (text == null)
                    text = string.Empty;
                // The getter returns this padded buffer with its trailing '\0' characters;
                // PadRight only lengthens, so a value longer than MaxLength is kept whole.
                text = text.PadRight(MaxLength, '\0');
                setDisplayedText();
            }
        }

        /// <summary>
        /// set displayedText and update the textbox
        /// </summary>
        public void setDisplayedText()
        {
            // Assigning base.Text moves the caret, so its position is saved here and restored
            // afterwards.
            var lastcaretindex = this.CaretIndex;
            text = text.PadRight(MaxLength, '\0');
            displayedText = text.Replace("\0", "_");
            if (displayedText.Length < MaxLength)
                displayedText = displayedText.PadRight(MaxLength, '_');
            base.Text = displayedText;
            this.CaretIndex = lastcaretindex;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            setDisplayedText();
            base.OnTextChanged(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (this.IsReadOnly) { return; }
            if (e.Key == Key.Insert)
                isInsert = !isInsert;
            else if (e.Key >= Key.Left && e.Key <= Key.Down)
            {
                base.OnPreviewKeyDown(e);
                return;
            }
            if (this.SelectionLength > 0)
            {
                // With a selection, character keys, Delete and Back remove only the selected span,
                // and the single-character cases below are skipped.
                if ((e.Key >= Key.D0 && e.Key <= Key.Z) || (e.Key >= Key.NumPad0 && e.Key <= Key.Divide) || e.Key == Key.Space || e.Key == Key.Delete || e.Key == Key.Back)
                {
                    text = text.Remove(this.SelectionStart, this.SelectionLength);
                }
            }
            else if (e.Key == Key.Back)
            {
                // Removing from the buffer shifts later characters left, and setDisplayedText pads
                // the freed slot at the end.
                if (CaretIndex > 0)
                    text = text.Remove(CaretIndex - 1, 1);
            }
            else if (e.Key == Key.Delete)
            {
                if (CaretIndex < text.Length)
                    text = text.Remove(CaretIndex, 1);
            }
            else if (e.Key == Key.Space)
            {
                // In overwrite mode the character under the caret is removed first; at the last
                // position Remove throws and the catch leaves the buffer unchanged.
                try
                {
                    text = text.PadRight(MaxLength, '\0');
                    if (!isInsert)
                        text = text.Remove(CaretIndex, 1);

                }
                catch {}
                // After the try block, one space is inserted at the caret in both modes. The string
                // is then cut back to MaxLength so its width stays fixed.
                text = text.PadRight(MaxLength, '\0');
                text = text.Insert(CaretIndex, " ");
                text = text.Substring(0, MaxLength);

                if (CaretIndex < MaxLength) { CaretIndex += 1; }
            }

            setDisplayedText();

            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (this.IsReadOnly) { return; }
            try
            {
                // Example: buffer "AB" plus fourteen '\0', caret 1, overwrite mode, input "X".
                // Removing index 1 leaves "A", the insert makes "AX", the cut keeps sixteen
                // characters, and the box shows "AX" and fourteen underscores.
                if (!isInsert)
                    text = text.Remove(CaretIndex, e.Text.Length);

            } catch {}

            text = text.PadRight(MaxLength,'\0');
            text = text.Insert(CaretIndex, e.Text);
            text = text.Substring(0, MaxLength);
            setDisplayedText();

            if (CaretIndex < MaxLength) { CaretIndex += e.Text.Length; }
            base.OnPreviewTextInput(e);
        }
    }
}
