/// <summary>How a measured value is compared with its limit.</summary>
public enum Comparation { less, lessOrEqual }
