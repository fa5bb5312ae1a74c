namespace TalviMex.Manager
{
    /// <summary>
    /// Defines unit sections enum
    /// </summary>
    public enum UnitSections
    {
        /// <summary> All sections are included </summary>
        All = 0x5B,
        /// <summary> Acceleration </summary>
        Acceleration = 0xFA,
        /// <summary> Activity </summary>
        Activity = 0xFB,
        /// <summary> Angle </summary>
        Angle = 0xFC,
        /// <summary> Velocity angular </summary>
        AngularVelocity = 0x21C,
        /// <summary> Area </summary>
        Area = 0xFD,
        /// <summary> Capacitance </summary>
        Capacitance = 0xFE,
        /// <summary> CatalyticActivity </summary>
        CatalyticActivity = 0xFF,
        /// <summary> Charge </summary>
        Charge = 0x100,
        /// <summary> Conductance </summary>
        Conductance = 0x101,
        /// <summary> Dose </summary>
        Dose = 0x102,
        /// <summary> Current </summary>
        ElectricCurrent = 0x103,
        /// <summary> Energy </summary>
        Energy = 0x104,
        /// <summary> Flow </summary>
        FlowRate = 0x105,
        /// <summary> Force </summary>
        Force = 0x106,
        /// <summary> ForceDensity </summary>
        ForceDensity = 0x107,
        /// <summary> Tension </summary>
        ForcePerLength = 0x108,
        /// <summary> Frequency </summary>
        Frequency = 0x109,
        /// <summary> Illumination </summary>
        Illuminance = 0x10A,
        /// <summary> Inductance </summary>
        Inductance = 0x10B,
        /// <summary> Data </summary>
        Information = 0x1A7,
        /// <summary> Length </summary>
        Length = 0x10C,
        /// <summary> LuminousIntensity </summary>
        LuminousIntensity = 0x10D,
        /// <summary> MagneticFieldStrength </summary>
        MagneticFieldStrength = 0x10E,
        /// <summary> MagneticFlux </summary>
        MagneticFlux = 0x10F,
        /// <summary> Magnetic Flux Density </summary>
        MagneticFluxDensity = 0x110,
        /// <summary> Mass </summary>
        Mass = 0x111,
        /// <summary> Money </summary>
        Money = 0x112,
        /// <summary> Permeability </summary>
        Permeability = 0x113,
        /// <summary> Permittivity </summary>
        Permittivity = 0x114,
        /// <summary> Potential </summary>
        Potential = 0x115,
        /// <summary> Power </summary>
        Power = 0x116,
        /// <summary> Pressure </summary>
        Pressure = 0x117,
        /// <summary> Resistance </summary>
        Resistance = 0x118,
        /// <summary> Resolution (optical) </summary>
        Resolution = 0x119,
        /// <summary> Substance </summary>
        Substance = 0x11A,
        /// <summary> Temperature </summary>
        Temperature = 0x11B,
        /// <summary> Time </summary>
        Time = 0x11C,
        /// <summary> Torque </summary>
        Torgue = 0x11D,
        /// <summary> Velocity </summary>
        Velocity = 0x11E,
        /// <summary> Viscosity (dynamic) (architecture) </summary>
        ViscosityDynamic = 0x11F,
        /// <summary> Viscosity (kinematic) </summary>
        ViscosityKinematic = 0x120,
        /// <summary> Volume </summary>
        Volume = 0x121
    }
}
