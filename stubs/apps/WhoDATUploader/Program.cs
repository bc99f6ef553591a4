// Stand-in for the bundled WhoDAT Uploader source; the real uploader is another program of the same maker.
System.Console.WriteLine("WhoDAT Uploader");
