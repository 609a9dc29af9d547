namespace Galsanor.Meters
{
    /// <summary>
    /// Вид архива прибора. Значения - статические экземпляры, сравниваются по ссылке.
    /// </summary>
    public sealed class ArchiveType
    {
        public static readonly ArchiveType Minute = new ArchiveType("Мин", true);
        public static readonly ArchiveType HalfHour = new ArchiveType("Пчас", true);
        public static readonly ArchiveType Hour = new ArchiveType("Час", true);
        public static readonly ArchiveType Day = new ArchiveType("Сут", true);
        public static readonly ArchiveType Decade = new ArchiveType("Дек", true);
        public static readonly ArchiveType Month = new ArchiveType("Мес", true);
        public static readonly ArchiveType Control = new ArchiveType("Контр", true);
        public static readonly ArchiveType ParamsLog = new ArchiveType("Изм", false);
        public static readonly ArchiveType ErrorsLog = new ArchiveType("НС", false);
        public static readonly ArchiveType Diags = new ArchiveType("Диаг", false);
        public static readonly ArchiveType PowerLog = new ArchiveType("Пит", false);
        public static readonly ArchiveType Turn = new ArchiveType("Смен", false);

        private ArchiveType(string acronym, bool interval)
        {
            Acronym = acronym;
            IsIntervalArchive = interval;
        }

        /// <summary> сокращение; его первая буква - суффикс имен архивных тегов, "t(ч)" </summary>
        public string Acronym { get; }

        /// <summary> записи идут с постоянным шагом по времени </summary>
        public bool IsIntervalArchive { get; }

        /// <summary> журнал событий: записи появляются по событиям </summary>
        public bool IsServiceArchive { get { return !IsIntervalArchive; } }

        public override string ToString()
        {
            return Acronym;
        }
    }
}
