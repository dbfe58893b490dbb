using System;
using GarmeVan;

// Zips the text given as the first argument, prints its text form, unzips that and prints the
// text it gets back.
CManagedZip zip = new CManagedZip();
Array zipped = null;
string text = null;

zip.Zip(args[0], ref zipped);
string textForm = "GarmeVanZipData" + BitConverter.ToString((byte[])zipped);
Console.WriteLine(textForm);
zip.UnZip(textForm, ref text);
Console.WriteLine(text);

// Zips the file given as the second argument and unzips its text form into <file>.unzipped.
if (args.Length > 1 && zip.ZipFile(args[1], ref zipped)
    && zip.UnZipFile("GarmeVanZipData" + BitConverter.ToString((byte[])zipped), args[1] + ".unzipped"))
    Console.WriteLine("Zipped " + args[1] + " to " + zipped.Length + " bytes and unzipped it into " + args[1] + ".unzipped");
