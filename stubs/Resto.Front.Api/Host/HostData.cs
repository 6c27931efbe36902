// Stand-in for the POS front host: the host's reference data (terminal group, terminal,
// restaurant, users, tables, products, payment and discount types, printers, cash register),
// read from host.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api.Host
{
    internal sealed class HostData
    {
        public TerminalsGroup TerminalsGroup { get; private set; }
        public Terminal Terminal { get; private set; }
        public Restaurant Restaurant { get; private set; }
        public List<User> Users { get; private set; }
        public List<Table> Tables { get; private set; }
        public List<ProductTag> ProductTags { get; private set; }
        public List<Product> Products { get; private set; }
        public List<PaymentType> PaymentTypes { get; private set; }
        public List<DiscountType> DiscountTypes { get; private set; }
        public PrinterRef ReportPrinter { get; private set; }
        public PrinterRef ReceiptPrinter { get; private set; }
        public CashRegister CashRegister { get; private set; }
        public int CafeSessionNumber { get; private set; }

        public static HostData Load(string path)
        {
            var json = JObject.Parse(File.ReadAllText(path));
            var data = new HostData
            {
                TerminalsGroup = new TerminalsGroup { Id = (Guid)json["terminalGroup"]["id"], Name = (string)json["terminalGroup"]["name"] },
                Terminal = new Terminal { Id = (Guid)json["terminal"]["id"], Name = (string)json["terminal"]["name"] },
                Restaurant = new Restaurant { Name = (string)json["restaurant"]["name"], RegistrationNumber = (string)json["restaurant"]["registrationNumber"] },
                Users = json["users"].Select(u => new User { Id = (Guid)u["id"], Name = (string)u["name"], Pin = (string)u["pin"] }).ToList(),
                Tables = json["tables"].Select(t => new Table { Id = (Guid)t["id"], Number = (int)t["number"] }).ToList(),
                ProductTags = json["productTags"].Select(t => new ProductTag { Id = (Guid)t["id"], Value = (string)t["value"] }).ToList(),
                DiscountTypes = json["discountTypes"].Select(t => new DiscountType { Id = (Guid)t["id"], Name = (string)t["name"] }).ToList(),
                ReportPrinter = new PrinterRef((string)json["printers"]["report"]),
                ReceiptPrinter = new PrinterRef((string)json["printers"]["receipt"]),
                CashRegister = new CashRegister
                {
                    Number = (int)json["cashRegister"]["number"],
                    FriendlyName = (string)json["cashRegister"]["name"],
                    SerialNumber = (string)json["cashRegister"]["serialNumber"],
                    FnSerialNumber = (string)json["cashRegister"]["fnSerialNumber"]
                },
                CafeSessionNumber = (int?)json["cafeSessionNumber"] ?? 1
            };

            data.Products = json["products"].Select(p => new Product
            {
                Id = (Guid)p["id"],
                Number = (string)p["number"],
                Name = (string)p["name"],
                Price = (decimal?)p["price"] ?? 0m,
                MeasuringUnitName = (string)p["unit"] ?? "pcs",
                IsActive = (bool?)p["active"] ?? true,
                Type = (ProductType)Enum.Parse(typeof(ProductType), (string)p["type"] ?? "Dish", true),
                ProductTags = (p["tags"] ?? new JArray()).Select(t => (IProductTag)data.ProductTags.First(tag => tag.Id == (Guid)t)).ToList()
            }).ToList();

            data.PaymentTypes = json["paymentTypes"].Select(p => new PaymentType
            {
                Id = (Guid)p["id"],
                Name = (string)p["name"],
                PaymentSystemKey = (string)p["paymentSystemKey"],
                IsEnabled = (bool?)p["enabled"] ?? true,
                IsHidden = (bool?)p["hidden"] ?? false,
                IsCombinable = (bool?)p["combinable"] ?? true,
                FiscalizeAsDiscount = (bool?)p["fiscalizeAsDiscount"] ?? false,
                ProcessAsDiscount = (bool?)p["processAsDiscount"] ?? false,
                PrintCheque = (bool?)p["printCheque"] ?? true
            }).ToList();

            return data;
        }
    }
}
