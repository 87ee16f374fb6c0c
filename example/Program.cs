using System;

/// <summary>
/// The start: builds the scene, then runs one typed command a line from standard input to its end,
/// printing the screen after each.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scene scene = Scene.Build();
        Console.Write(scene.Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                scene.Command(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
            Console.Write(scene.Screen());
        }
    }
}
