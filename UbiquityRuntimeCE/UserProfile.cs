/*
 * Holds a user's profile: an av role, a level, display name, email, locale, time zone, avatar,
 * last login time and eleven bool status switches, each set on its own.
 */
using System;

[Marker]
internal struct UserProfile
    {
    [FieldOrder(0)]
    public av Role;
    [FieldOrder(1)]
    public int Level;
    /// <summary>
    /// Nothing in the struct keeps these switches consistent, so for example IsBanned and IsActive
    /// can both be true at the same time.
    /// </summary>
    [FieldOrder(2)]
    public bool IsAdmin;
    [FieldOrder(3)]
    public string DisplayName;
    [FieldOrder(4)]
    public bool IsVerified;
    [FieldOrder(5)]
    public bool IsActive;
    [FieldOrder(6)]
    public DateTime LastLogin;
    [FieldOrder(7)]
    public bool IsLocked;
    [FieldOrder(8)]
    public string Email;
    [FieldOrder(9)]
    public bool IsNotified;
    [FieldOrder(10)]
    public string Locale;
    [FieldOrder(11)]
    public bool IsSubscribed;
    [FieldOrder(12)]
    public string TimeZone;
    [FieldOrder(13)]
    public bool IsBanned;
    [FieldOrder(14)]
    public string Avatar;
    [FieldOrder(15)]
    public bool IsPublic;
    [FieldOrder(16)]
    public bool IsTrial;
    [FieldOrder(17)]
    public bool IsSuspended;
    [FieldOrder(18)]
    public bool IsDeleted;
    }
