/*
 * Callback signatures raised by the kit's controls. Thirteen of them pass the control instance
 * that changed. The two track delegates pass integer indices and a bool status instead.
 */
namespace SeldaVik.UIKit
{
    public delegate void BangValueChanged(BangButton button);

    public delegate void EnumUpDownValueChangedDelegate(EnumUpDown control);

    public delegate void FileChanged(FileSelector button);

    public delegate void FlopValueChanged(FlopButton button);

    public delegate void FolderChanged(FolderSelector button);

    public delegate void LabelStatusChangedDelegate(LabelStatus status);

    public delegate void NumericUpDownValueChangedDelegate(NumericUpDown control);

    public delegate void RGBASliderValueChanged(RGBASlider slider);

    public delegate void RadioValueChanged(RadioButton radio);

    public delegate void SliderValueChanged(Slider slider);

    public delegate void TextBoxValueChanged(TextField textfield);

    public delegate void ToggleValueChanged(ToggleButton button);

    /// <summary>
    /// Reports a change at a track and step position by its two integer indices, along with the new
    /// bool status.
    /// </summary>
    public delegate void TrackElementChangedDelegate(int trackid, int stepid, bool newstatus);

    public delegate void TrackEnableChangedDelegate(int index, bool newstatus);

    public delegate void VSliderValueChanged(VSlider slider);
}
