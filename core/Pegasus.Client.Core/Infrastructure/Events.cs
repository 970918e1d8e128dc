using Prism.Events;

namespace Pegasus.Client.Core.Infrastructure.Events
{
    /// <summary>The application views and subtypes of the client.</summary>
    public enum ApplicationViewName
    {
        ExperimentList,
        Kinetics,
        OD600,
        ChemometricMethod,
        UvVisMeasureView,
        CustomRunView,
        PedestalImageCheckView,
        IntensityCheckView,
        PerformanceVerificationRunView,
        NucleicAcidMeasureView,
        ProteinA280MeasureView,
        ProteinsAndLabelsMeasureView,
        ProteinA205MeasureView,
        MicroArrayMeasureView,
        ColorimetricsMeasureView
    }

    /// <summary>Published when the client shows another application view.</summary>
    public class ApplicationChangeEvent : PubSubEvent<ApplicationViewName>
    {
    }
}
