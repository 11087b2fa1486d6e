// operator subshader (EvveTo.Modules.SubShaders.WaveOperator): turns the displacement amount into a sine wave of it.
// Pasted into a modifier host; each property of the bag is the variable WaveOperator_<Property>.

float WaveOperator_Frequency;
float WaveOperator_Amplitude;
float WaveOperator_Phase;

float WaveOperator(float d)
{
    return sin(d * WaveOperator_Frequency + WaveOperator_Phase) * WaveOperator_Amplitude;
}
