// The vehicle screen's categories, in the order of its category buttons.
public enum CarCategory
{
    Standard,
    Premium,
    Special,
    Mycars
}
