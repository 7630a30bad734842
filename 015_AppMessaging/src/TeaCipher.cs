/*
 * Selects an algorithm number on a SymmetricCipher base and applies a fixed key size for some
 * numbers.
 */
namespace App.Messaging
{
    internal sealed class TeaCipher : SymmetricCipher
    {
        public TeaCipher(object sink, object settings) : base(sink, settings, 0)
        {
        }

        public void SetPaddingMode(int algorithm)
        {
            // Only a change reinitializes; SetAlgorithm, InitializeAlgorithm and GetIterationCount
            // run in this order, so the key size is applied after the algorithm has changed.
            if (this.GetAlgorithm() != algorithm)
            {
                this.SetAlgorithm(algorithm);
                this.InitializeAlgorithm();
                this.GetIterationCount();
            }
        }

        public int GetInputBuffer()
        {
            return this.GetAlgorithm();
        }

        protected internal override string ProcessProperty(ConfigRequest request)
        {
            // TeaAlgorithm reads and writes the variant; other names go to the base.
            if (request.IsNamed("TeaAlgorithm"))
            {
                if (request.IsRead())
                {
                    return this.GetTeaVariant() + "";
                }
                this.SetTeaVariant(request.GetInt());
            }
            else
            {
                return base.ProcessProperty(request);
            }
            return "";
        }

        public void GetIterationCount()
        {
            // Maps algorithm 1 to 448, 5 to 128, 6 to 2048 and 8 to 192; other numbers keep the
            // current key size.
            switch (this.GetInputBuffer())
            {
                case 1:
                    this.ApplyKeySize(448);
                    break;
                case 5:
                    this.ApplyKeySize(128);
                    break;
                case 6:
                    this.ApplyKeySize(2048);
                    break;
                case 8:
                    this.ApplyKeySize(192);
                    break;
            }
        }

    }
}
