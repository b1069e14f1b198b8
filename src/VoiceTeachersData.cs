/*
 * API model holding the teacher records that the selection page shows as buttons.
 */
using System.Collections.Generic;

public class VoiceTeachersData : ApiModel
{
    public List<VoiceTeacherData> Teachers { get; set; }
}
