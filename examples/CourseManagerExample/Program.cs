using System;
using GARVATRO.CourseManager;

// The course manager starts behind its protection check, as every program that uses it does.
// The check's stand-in refuses, so the manager stays closed and no course can be made.
class Program
{
    static void Main()
    {
        try
        {
            Manager.initializeCourseManager();
            Console.WriteLine("course manager initialised");
        }
        catch (Exception e)
        {
            Console.WriteLine("initializeCourseManager: " + e.Message);
        }
        Console.WriteLine("Manager.Initialized: " + Manager.Initialized);
        try
        {
            new Course();
        }
        catch (Exception e)
        {
            Console.WriteLine("new Course(): " + e.Message);
        }
    }
}
