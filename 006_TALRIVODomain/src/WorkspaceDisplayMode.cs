namespace TALRIVO.Domain;

/// <summary>Explicit local-FR fixed package and US main/marketdepth preference; never market state.</summary>
public enum WorkspaceDisplayMode{FR,US,Auto}
