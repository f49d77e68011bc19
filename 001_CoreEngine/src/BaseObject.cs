namespace CoreEngine
{
    /// <summary>
    /// Базовый объект элемента коллекции
    /// </summary>
    public abstract class BaseObject
    {
        /// <summary>
        /// Коллекция, в которой находится объект; null вне коллекции
        /// </summary>
        public object Parent { get; set; }
    }
}
