/*
 * Reveals a list of lines one letter at a time in a TextMeshPro box, each line after its own
 * delay, raising printedLetter when the shown text grows and complete after the last line.
 * StartPrinting puts the index before the first line and advances. Update then counts elapsed time
 * for the current line, works out how many letters to show, and advances once the line has stayed
 * full for one letter's time. Elapsed time starts negative to hold the line's delay.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace TheStrive.UI.MessageDisplay
{
    public class TextPrinter : MonoBehaviour
    {
        [System.Serializable]
        private struct Line
        {
            [TextArea(3, 10)] [SerializeField]
            public string text;

            [Range(0, 10)] [SerializeField]
            public float delayBefore;
        }
        #region Fields ***

        [SerializeField] private Line[] lines;
        [SerializeField] private float timePerLetter;
        [SerializeField] private TextMeshProUGUI textBox;
        [SerializeField] private bool printOnEnable;

        #endregion

        #region Properties ***

        private bool _printing;
        private int _currentMessageIndex;
        private float _timePrintingCurrentMessage;
        private int _lettersPrinted;
        
        private Line CurrentLine => lines[_currentMessageIndex];

        #endregion

        #region Events ***

        public UnityEvent printedLetter;
        public UnityEvent complete;

        #endregion

        #region Unity Callbacks ***

        private void OnEnable()
        {
            if (printOnEnable)
                StartPrinting();
        }

        #endregion

        #region Methods ***

        public void StartPrinting()
        {
            _printing = true;
            _currentMessageIndex = -1;
            StartPrintingNextMessage();
        }

        private void Update()
        {
            if (!_printing) return;
                
            // Uses scaled time, so with a time scale of 0 printing pauses.
            _timePrintingCurrentMessage += Time.deltaTime;
            
            if (_timePrintingCurrentMessage <= 0.0f) return;
            
            // Letters due so far, truncated: with 0.05 s per letter and 0.12 s elapsed, 2 letters
            // show.
            int lettersToPrint = timePerLetter > 0 ? (int) (_timePrintingCurrentMessage / timePerLetter) : CurrentLine.text.Length + 1;

            // Length + 1 keeps a full line on screen for one extra letter's time. For Hi at 0.1 s
            // per letter, the line is full at 0.2 s and the next line starts at 0.3 s. The last
            // line stays in the box after complete.
            if (lettersToPrint >= CurrentLine.text.Length + 1)
            {
                StartPrintingNextMessage();
                return;
            }
            
            // Rebuilds the text only when the letter count changes, so printedLetter fires once
            // per new letter. The count is kept per line, since the box still holds the previous
            // line until the new one's first rebuild.
            if (lettersToPrint == _lettersPrinted && lettersToPrint == textBox.text.Length) return;
                    
            //sadly c# strings are immutable, so we need to create a new one for every letter...
            string textInBox = "";
            for (int i = 0; i < lettersToPrint; i++)
                textInBox += CurrentLine.text[i];

            textBox.text = textInBox;
            _lettersPrinted = lettersToPrint;
            // A frame that reveals several letters at once raises this only once.
            printedLetter?.Invoke();
        }

        //assumes the text is already fully printed
        private void StartPrintingNextMessage()
        {
            int nextMessageIndex = _currentMessageIndex + 1;
            
            if (nextMessageIndex < lines.Length)
            {
                _currentMessageIndex = nextMessageIndex;
                _lettersPrinted = 0;
                // The delay becomes negative elapsed time: a 1.5 s delay starts at -1.5, and
                // Update returns early until the time passes 0.
                _timePrintingCurrentMessage = -CurrentLine.delayBefore;
                return;
            }

            CompletePrinting();
        }
        
        private void CompletePrinting()
        {
            _printing = false;
            _currentMessageIndex = 0;
            
            // Raised after _printing is cleared, so a listener may call StartPrinting to begin
            // again from the first line.
            complete?.Invoke();
        }
        
        #endregion
    }
}
