using System.Collections.Generic;
using System.Linq;

namespace PeltaDor {

    /// <summary>
    /// Содержит общие перечисления
    /// </summary>
    public class Enums {
        /// <summary>
        /// Порядок байтов
        /// </summary>
        public enum Endianness {
            /// <summary>
            /// These numeric values are part of the contract, because the docs on the add methods
            /// describe them as 0 for Little and 1 for Big.
            /// </summary>
            Little = 0,
            Big = 1,
        }
    }

    /// <summary>
    /// Описывает список возможных значение класса
    /// </summary>
    /// <remarks>
    /// В архитектуре RenvaRio, любое значение, логически связанное, должно быть представлено в виде класса, с определенным перечислением. Данный класс <see cref="CustomEnum{T}" /> дает содержит <see cref="IEnumerable{T}"/>, по проверяемому значению
    /// </remarks>
    public class CustomEnum<T> {
        
    /// <summary>
    /// This is exposed as a public field, so callers can replace the array. A null array makes
    /// Contains and GetValue throw.
    /// </summary>
    public T[] Items;
    
    /// <summary>
    /// Возвращает значение по индексу
    /// </summary>
    /// <param name="index">Индекс конкретного</param>
    /// <returns></returns>
    public T GetValue(ushort index)
    {
        // An index outside the array throws IndexOutOfRangeException.
        return Items[index];
    }

    /// <summary>
    /// Проверят существует ли значение в <see cref="IEnumerable{T}"/> 
    /// </summary>
    /// <param name="value"></param>
    /// <returns><c>bool</c> true - содержит значение</returns>
    public bool Contains(T value)
    {
        // This is linear search with the default equality for T.
        return Items.Contains(value);
    }

    /// <summary>
    /// Создает экземпляр класса <see cref="IEnumerable{T}"/>
    /// </summary>
    /// <param name="elements"></param>
    public CustomEnum (params T[] elements)
    {
        // The params array is stored as given, not copied.
        Items = elements;
    }
    
}

}
