/*
 * Process-wide static state shared by the program: loaded settings, scheduler settings, open
 * configuration, parsed command line, license, current sign process, and profile and card maps.
 * Nothing here sets it up or locks it, so callers assign the properties before reading them.
 * Profiles and Cards start as empty dictionaries, and the rest stay null until assigned.
 */
using CyraLio.models;
using AlveTro.models;
using AlveTro.utils;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace AlveTro.classes
{
  public static class Globals
  {
    public static String File { get; set; }
    public static Settings.Schedguler SchedgulerSettings { get; set; }
    public static Settings Settings { get; set; }
    public static Configuration Config { get; set; }
    public static CommandLine CommandLine { get; set; }
    public static Dictionary<string, string> Profiles = new Dictionary<string, string>();
    public static Dictionary<string, string[]> Cards = new Dictionary<string, string[]>();
    public static Dictionary<string, string> ActiveProfiles { get; set; }
    public static SignProcess SignProcess { get; set; }
    public static License License { get; set; }
  }
}
