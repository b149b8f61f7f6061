/*
 * Declares an internal contract for a record of text, integer, short, double and date values, plus
 * fourteen parameterless steps and two string-to-string methods. Some members are write-only and
 * others read-only, so the implementer decides which values callers may set and which it supplies
 * itself. The interface holds no logic and sets no required order for the steps.
 */
using System;

/// <summary>
/// Internal, so only code in the same assembly can implement or reference it.
/// </summary>
internal interface ITaxCardRecord
{
    /// <summary>
    /// Write-only: callers can assign this value but cannot read it back through the interface.
    /// </summary>
    int IntValue01 { set; }

    string TextValue01 { get; set; }

    int IntValue02 { get; set; }

    string TextValue02 { get; set; }

    string TextValue03 { get; set; }

    string TextValue04 { get; set; }

    string TextValue05 { get; set; }

    string TextValue06 { get; set; }

    string TextValue07 { get; set; }

    short ShortValue01 { get; set; }

    string TextValue08 { get; set; }

    string TextValue09 { get; set; }

    string TextValue10 { get; set; }

    string TextValue11 { get; set; }

    string TextValue12 { get; set; }

    string TextValue13 { get; set; }

    string TextValue14 { get; set; }

    string TextValue15 { get; set; }

    string TextValue16 { get; set; }

    string TextValue17 { get; set; }

    double AmountValue01 { get; set; }

    double AmountValue02 { get; set; }

    double AmountValue03 { get; set; }

    short ShortValue02 { get; set; }

    double AmountValue04 { get; set; }

    /// <summary>
    /// Get-only: callers cannot assign it through this interface, so the implementer supplies it.
    /// </summary>
    double AmountValue05 { get; }

    double AmountValue06 { get; }

    /// <summary>
    /// DateTime is a value type, so this never yields null.
    /// </summary>
    DateTime DateValue01 { get; }

    short ShortValue03 { get; }

    short ShortValue04 { get; set; }

    /// <summary>
    /// Write-only, like IntValue01 and ShortValue08.
    /// </summary>
    short ShortValue05 { set; }

    short ShortValue06 { get; }

    short ShortValue07 { get; }

    short ShortValue08 { set; }

    string TextValue18 { get; set; }

    string TextValue19 { get; set; }

    string TextValue20 { get; set; }

    string TextValue21 { get; set; }

    string TextValue22 { get; set; }

    string TextValue23 { get; set; }

    string TextValue24 { get; set; }

    string TextValue25 { get; set; }

    string TextValue26 { get; set; }

    string TextValue27 { get; set; }

    string TextValue28 { get; set; }

    string TextValue29 { get; set; }

    string TextValue30 { get; set; }

    string TextValue31 { get; set; }

    string TextValue32 { get; set; }

    string TextValue33 { get; set; }

    string TextValue34 { get; set; }

    double AmountValue07 { get; set; }

    string TextValue35 { get; set; }

    string TextValue36 { get; set; }

    string TextValue37 { get; set; }

    string TextValue38 { get; set; }

    string TextValue39 { get; set; }

    string TextValue40 { get; set; }

    short ShortValue09 { get; set; }

    string TextValue41 { get; set; }

    int IntValue03 { get; set; }

    /// <summary>
    /// Every property from here to the end of the list is get-only.
    /// </summary>
    int IntValue04 { get; }

    double AmountValue08 { get; }

    string TextValue42 { get; }

    DateTime DateValue02 { get; }

    short ShortValue10 { get; }

    short ShortValue11 { get; }

    short ShortValue12 { get; }

    short ShortValue13 { get; }

    short ShortValue14 { get; }

    string TextValue43 { get; }

    string TextValue44 { get; }

    short ShortValue15 { get; }

    string TextValue45 { get; }

    string TextValue46 { get; }

    string TextValue47 { get; }

    string TextValue48 { get; }

    /// <summary>
    /// The steps take no arguments and return nothing, so any effect reaches callers through state
    /// or side effects.
    /// </summary>
    void RunStep01();

    void RunStep02();

    void RunStep03();

    void RunStep04();

    void RunStep05();

    void RunStep06();

    void RunStep07();

    void RunStep08();

    void RunStep09();

    void RunStep10();

    void RunStep11();

    void RunStep12();

    void RunStep13();

    void RunStep14();

    /// <summary>
    /// The interface fixes no rule for null or empty input; that is left to the implementer.
    /// </summary>
    string FormatText(string string_0);

    string NormalizeText(string string_0);
}
