using System;

namespace DataAccess {
    /// <summary>
    /// Коннектор к базе данных
    /// </summary>
    internal sealed class ConnectionSettings14 : RecordBase {

        #region Внутренние переменные

        private string providerType;

        private FileChecker.FileEntry entry;

        #endregion

        #region Коннекции

        /// <summary>
        /// Базовый коннектор к базе на диске.
        /// </summary>
        public ConnectionSettings14()
            : this(ResponseParser.DecodeStringAlternate(3, 333513041, '\u0017'), ResponseParser.DecodeStringAlternate(6, 333513044, 'É'), ResponseParser.DecodeStringAlternate(8, 333513050, '9')) {
        }



        /// <summary>
        /// Базовый коннектор к базе на диске.
        /// </summary>
        public ConnectionSettings14(String name, String path)
            : this(name, path, ResponseParser.DecodeStringAlternate(3, 333513041, '¡')) {
        }



        /// <summary>
        /// Коннектор к базе на диске.
        /// </summary>
        /// <param name="name">Название базы</param>
        /// <param name="path">Путь</param>
        /// <param name="strProvider">Тип провайдера</param>
        public ConnectionSettings14(String name, String path, String strProvider)
        {
            entry = new FileChecker.FileEntry();

            entry.Owner = CreateBuffer(path);

            entry.Path = name;

            providerType = strProvider;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает имя базы
        /// </summary>
        /// <returns>Имя базы</returns>
        public String GetOsMajorVersion() {
            String name = entry.Path;

            return name;
        }



        /// <summary>
        /// Получить путь к базе данных
        /// </summary>
        /// <returns>Путь к базе данных</returns>
        public String GetQuoteString() {
            String db = entry.Owner.GetAllText();


            return db;
        }



        /// <summary>
        /// Считать байты из базы
        /// </summary>
        /// <param name="start">Начальная позиция</param>
        /// <param name="count">Количество байт для считывания</param>
        /// <returns>Считанные байты</returns>
        public Byte[] ReadBlock(int start, int count) {
            // The second argument is an end position, start + count, not a length; a count that
            // pushes the sum past int.MaxValue wraps to a negative end.
            Object block = entry.Owner.Slice(start, start + count);


            // The "as" cast gives null rather than throwing when Slice returns something other
            // than a byte array.
            Byte[] result = block as Byte[];

            return result;
        }



        /// <summary>
        /// Возвращает размер базы
        /// </summary>
        /// <returns>Размер базы</returns>
        public int GetPageSize() {
            // The size reported is the buffer's current position, so it grows with every
            // AppendText.
            int size = entry.Owner.GetPosition();


            return size;
        }



        /// <summary>
        /// Возвращает тип базы
        /// </summary>
        /// <returns>Строка с типом базы</returns>
        public String GetFileName() {
            String db = providerType;

            return db;
        }



        /// <summary>
        /// Задать имя базы
        /// </summary>
        /// <param name="value">Имя</param>
        public void SetFileName(String value) {
            entry.Path = value;
        }



        /// <summary>
        /// Задать путь к базе данных
        /// </summary>
        /// <param name="value">Путь к базе данных</param>
        public void SetDataSource(String value) {
            entry.Owner.AppendText(value);
        }

        private static ByteBuffer7 CreateBuffer(String text) {
            ByteBuffer7 buffer = new ByteBuffer7();
            // The encoding is set before the first AppendText so the text is stored with it.
            buffer.SetEncoding(DaemonDataSourceFactory.ResolveName('v', 8, 1485140399, typeof(DaemonDataSourceProvider)));
            buffer.AppendText(text);
            return buffer;
        }



        /// <summary>
        /// Задать тип базы
        /// </summary>
        /// <param name="value">Тип базы</param>
        public void SetDescription(String value) {
            providerType = value;
        }



        #endregion

        #region Безопасный клон

        /// <summary>
        /// Отдельный экземпляр класса
        /// </summary>
        public override Object Clone() {
            // The copy gets its own entry and ByteBuffer7, so changes to either instance stay
            // separate.
            ConnectionSettings14 cloned = (ConnectionSettings14)MemberwiseClone();
            cloned.entry = new FileChecker.FileEntry();
            cloned.entry.Owner = CreateBuffer(GetQuoteString());
            cloned.entry.Path = entry.Path;

            return (cloned);
        }

        #endregion

        /// <summary>
        /// The resolver is registered once per type, before any constructor runs and before the
        /// encoded default strings are decoded.
        /// </summary>
        static ConnectionSettings14() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
