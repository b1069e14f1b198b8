/*
 * Holds the list of voice teachers the selection page displays.
 */
using System.Collections.Generic;
using Privaren.Models;

public class VoiceTeachersList : ApiModel
{
    public List<VoiceTeacher> Teachers { get; set; }
}
