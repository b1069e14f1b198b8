/*
 * Holds a list of students in one wrapper object.
 */
using System.Collections.Generic;

public class StudentList
{
    public List<Student> Students { get; set; }
}
