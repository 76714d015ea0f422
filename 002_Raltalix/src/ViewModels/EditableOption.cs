namespace Raltalix.ViewModels;

/// <summary>Opção do <see cref="BoardFormViewModel"/>, para campos de escolha.</summary>
public class EditableOption : EditableBoardItem;
