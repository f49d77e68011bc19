namespace CoreEngine.ImageControls
{
    /// <summary>
    ///     Представляет элемент управления предпросмотра документа
    /// </summary>
    public interface IPreViewControl
    {
        /// <summary>
        ///     Задает изображение для предпросмотра
        /// </summary>
        void SetImage(ImageObject imgObj);

        /// <summary>
        ///     Возвращает и задает менеджер образов
        /// </summary>
        ImageObjectManager ImageManager { get; set; }

        /// <summary>
        ///     Перезагружает текущее изображение
        /// </summary>
        void ReloadCurrentImage();

        /// <summary>Индикатор показа изображения с прогресс-бааром</summary>
        bool ShowWaitingImage { get; set; }
    }
}
