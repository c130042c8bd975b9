/*
 * Keeps a bounded first-in-first-out history of recent objects and renders it as text, one line
 * per entry. SiclWrapper records each write here and puts the text into its exception details.
 */
using System.Collections;

namespace Agilent.B1500.Instrumentation.Bus {
    public class Chronicler {
        private const int capacity = 128;
        private Queue history;

        public Chronicler() {
            this.history = new Queue( capacity );
        }

        public void Clear() {
            this.history.Clear();
        }

        /// <summary>
        /// Oldest entries are dropped only while more than 128 remain, and then the new one is
        /// appended; at 129 entries one is dequeued and one added, so the count stays at 129.
        /// </summary>
        public void Chronicle( object fact ) {
            while ( this.history.Count > capacity ) {
                this.history.Dequeue();
            }
            this.history.Enqueue( fact );
        }

        /// <summary>
        /// Null entries are skipped, and an empty history yields string.Empty.
        /// </summary>
        public string Concatenate() {
            object[] chronicle = this.history.ToArray();
            string concatenated = string.Empty;
            for ( int i = 0; i < chronicle.Length; i++ ) {
                if ( chronicle[i] != null ) {
                    concatenated += chronicle[i].ToString() + System.Environment.NewLine;
                }
            }
            return concatenated;
        }
    }
}
