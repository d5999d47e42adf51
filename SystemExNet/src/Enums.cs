namespace System.ExNet
{
    /// <summary>
    /// Режим последовательной передачи данных
    /// </summary>
    public enum Mode
    {
        /// <summary>7 бит данных; без бита четности; 2 стоповых бита</summary>
        Cp_7N2 = 0,
        /// <summary>7 бит данных; бит четности: четность; 1 стоповый бит</summary>
        Cp_7E1 = 1,
        /// <summary>7 бит данных; бит четности: нечетность; 1 стоповый бит</summary>
        Cp_7O1 = 2,
        /// <summary>8 бит данных; без бита четности; 1 стоповый бит</summary>
        Cp_8N1 = 3,
        /// <summary>8 бит данных; бит четности: четность; 1 стоповый бит</summary>
        Cp_8E1 = 4,
        /// <summary>8 бит данных; бит четности: нечетность; 1 стоповый бит</summary>
        Cp_8O1 = 5,
        /// <summary>8 бит данных; без бита четности; 2 стоповых бита</summary>
        Cp_8N2 = 6,
        /// <summary>8 бит данных; бит четности: четность; 2 стоповых бита</summary>
        Cp_8E2 = 7,
        /// <summary>8 бит данных; бит четности: нечетность; 2 стоповых бита</summary>
        Cp_8O2 = 8,
        /// <summary>9 бит данных; без контроля четности; 1 стоповый бит</summary>
        Cp_9N1 = 9,
        /// <summary>9 бит данных; без контроля четности; 2 стоповых бита</summary>
        Cp_9N2 = 10,
        /// <summary>9 бит данных; контроль четности; 1 стоповый бит</summary>
        Cp_9E1 = 11,
        /// <summary>9 бит данных; контроль нечетности; 1 стоповый бит</summary>
        Cp_9O1 = 12,
    }

    /// <summary>
    /// Скорость последовательной передачи данных
    /// </summary>
    public enum Speed
    {
        /// <summary>1200 бит/с</summary>
        Br1200 = 0,
        /// <summary>2400 бит/с</summary>
        Br2400 = 1,
        /// <summary>4800 бит/с</summary>
        Br4800 = 2,
        /// <summary>9600 бит/с</summary>
        Br9600 = 3,
        /// <summary>19200 бит/с</summary>
        Br19200 = 4,
        /// <summary>38400 бит/с</summary>
        Br38400 = 5,
        /// <summary>56000 бит/с</summary>
        Br56000 = 6,
        /// <summary>57600 бит/с</summary>
        Br57600 = 7,
        /// <summary>115200 бит/с</summary>
        Br115200 = 8,
    }

    /// <summary>
    /// Интерфейс последовательного порта
    /// </summary>
    public enum PortInterface
    {
        /// <summary>RS-232</summary>
        Rs232 = 0,
        /// <summary>RS-485</summary>
        Rs485 = 1,
    }

    /// <summary>
    /// Тип команды
    /// </summary>
    public enum QueryMode
    {
        /// <summary>Команда чтения данных</summary>
        Read = 0x03,
        /// <summary>Команда записи данных</summary>
        Write = 0x10,
    }
}
