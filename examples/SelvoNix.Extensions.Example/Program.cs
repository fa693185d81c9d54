/*
 * Parses a sample JSON document and prints values read from it by path, each converted by GetValue
 * to the type asked for.
 */
using System;
using System.Text.Json;
using SelvoNix.Extensions.Json;

using var doc = JsonDocument.Parse(
    """
    {"user":{"Name":"Ann","age":42,"active":true,"joined":"05/03/2024"},
     "orders":[{"id":1},{"id":3000000000,"tags":["new","paid"]}]}
    """);

Console.WriteLine($"name: {doc.GetValue<string>("$.user.Name")}");
Console.WriteLine($"age: {doc.GetValue<int>("user.age")}");
Console.WriteLine($"order id: {doc.GetValue<long>("orders[1].id")}");
Console.WriteLine($"active: {doc.GetValue<bool>("user.active")}");
Console.WriteLine($"joined: {doc.GetValue<DateTime>("user.joined", new[] { "dd/MM/yyyy" }):yyyy-MM-dd}");
// With [*] the tests expect the first element on which the rest of the path resolves, here the
// second order; ?? covers a null result.
Console.WriteLine($"tags: {string.Join(", ", doc.GetValue<string[]>("orders[*].tags") ?? [])}");
Console.WriteLine($"user: {doc.GetValue<User>("user")}");

record User(string Name, int Age);
