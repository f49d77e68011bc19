using System;
using System.Collections.Generic;
using System.Drawing;

namespace CoreEngine.ImageControls
{
    /// <summary>
    ///     Представляет элемент управления предпросмотра документа в уменьшенном виде
    /// </summary>
    public interface IMiniPreViewControl
    {
        /// <summary>
        ///     Возвращает и задает размер элементов размера
        /// </summary>
        Size ImageSize { get; set; }

        /// <summary>
        ///     Загружает новую коллекцию изображений в элемент управления уменьшенного предпросмотра
        /// </summary>
        /// <param name="imageCollection">Коллекция загружаемых изображений</param>
        void DataBind(ImageObjectCollection imageCollection);

        /// <summary>
        ///     Выбирает указанный элемент из коллекции в элементе управления уменьшенного предпросмотра
        /// </summary>
        void ChangeSelectedItem(ImageObject itemToSelect);

        /// <summary>
        ///     Получает выбранные изображения
        /// </summary>
        List<ImageObject> GetSelectedImages();

        /// <summary>
        ///     Прокручивает коллекцию к указанному элементу
        /// </summary>
        void ScrollToItem(ImageObject addedImage);

        /// <summary>
        ///     Выполняет обновление коллекции изображений для уменьшенного предпросмотра
        /// </summary>
        void SafeUpdateImages(Action action);

        /// <summary>
        /// IPreViewControl declares the same property, so one class can satisfy both interfaces
        /// with a single ImageManager member.
        /// </summary>
        ImageObjectManager ImageManager { get; set; }

        /// <summary>
        ///     Добавляет новый объект в указанную позицию
        /// </summary>
        /// <param name="io">Новый объект</param>
        /// <param name="index">Позиция</param>
        void AddItem(ImageObject io, int index);

        /// <summary>
        ///     Добавляет новые объекты
        /// </summary>
        /// <param name="ios">Массив объектов</param>
        void AddItems(ImageObject[] ios);

        /// <summary>
        ///     Удаляет заданные объекты
        /// </summary>
        /// <param name="objects">Перечисление объектов</param>
        void RemoveItems(IEnumerable<ImageObject> objects);

        /// <summary>
        ///     Меняет местами объекты под индексами
        /// </summary>
        /// <param name="index1">Первый объект</param>
        /// <param name="index2">Второй объект</param>
        void Swap(int index1, int index2);
    }
}
